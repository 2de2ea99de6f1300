namespace AltaRo.DataAccess
{
    /// <summary>
    /// The database engines a DBManager can open.
    /// </summary>
    public enum DataProvider
    {
        SQLite
    }
}
