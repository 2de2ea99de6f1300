namespace AltaRo.Common
{
    /// <summary>
    /// The values are not bit flags; Results and All are separate codes, not combinations of the
    /// others.
    /// </summary>
    public enum EAutoZero
    {
        None = 0,
        /// <summary>
        /// Reset the extension readings only
        /// </summary>
        Extension_Results = 50,
        /// <summary>
        /// Reset the load Readings only
        /// </summary>
        Load_Results = 57,
        /// <summary>
        /// Reset the torque Readings only
        /// </summary>
        Torque_Results = 68,
        /// <summary>
        /// Reset all the readings
        /// </summary>
        Results = 2,
        /// <summary>
        /// Reset all readings and internal variables
        /// </summary>
        All = 3,
        /// <summary>
        /// Zero every channel at the beginning only (EZero.Beginning)
        /// </summary>
        Beginning = 4,
        /// <summary>
        /// The single-channel options under the channel names the test setup uses
        /// </summary>
        Force = Load_Results,
        Torque = Torque_Results,
        Travel = Extension_Results,
    }
}
