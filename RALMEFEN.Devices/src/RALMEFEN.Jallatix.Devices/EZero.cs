namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// None, Load and Position choose what a reset zeroes (nothing, the load reading, the whole
    /// measurement). Disabled, Enabled, Beginning and BothEnds are the auto-zero setting of a data
    /// source in a test; BothEnds and Beginning share their numbers with the application's
    /// auto-zero options All and Beginning.
    /// </summary>
    public enum EZero
    {
        None = 0,
        Disabled = None,
        Load = 1,
        Position = 2,
        BothEnds = 3,
        Beginning = 4,
        Enabled = 5
    }
}
