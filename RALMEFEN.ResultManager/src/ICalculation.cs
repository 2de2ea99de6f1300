using RALMEFEN.Test.Common;
using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// A single calculation provided by a result.
    /// </summary>
    public interface ICalculation
    {
        /// <summary>
        /// Identifies the calculation within its result.
        /// </summary>
        Guid Id { get; }
        bool IsSelected { get; set; }
        string Name { get; }
        ITestParameterConstraints TestConstraints { get; }
    }
}
