namespace AltaRo.Common
{
    /// <summary>
    /// Provides contarct for class that can copy its self or copy from another instance
    /// </summary>
    /// <typeparam name="T">Instance from which the copy is coming from</typeparam>
    public interface ICopyable<T>
    {
        /// <summary>
        /// Creates a copy of the current instance
        /// </summary>
        /// <returns>The newly created instance</returns>
        T Copy();

        /// <summary>
        /// Copies the contents of a given instance onto itself
        /// </summary>
        /// <param name="obj">The instance to copy contents from</param>
        void CopyFrom(T obj);
    }
}
