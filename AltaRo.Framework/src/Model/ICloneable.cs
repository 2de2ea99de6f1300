namespace AltaRo.Framework.Model
{
    /// <summary>
    /// A clone typed as the class itself.
    /// </summary>
    public interface ICloneable<out T>
    {
        T Clone();
    }
}
