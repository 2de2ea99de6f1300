using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// The test parameters a result or calculation needs, whatever enum names them; the generic
    /// ITestParameterConstraint lists them.
    /// </summary>
    public interface ITestParameterConstraints : ICloneable, IEquatable<ITestParameterConstraints>
    {
    }
}
