namespace RALMEFEN.Jallatix.Devices.Exception
{
    /// <summary>
    /// A test asks for a data source the connected gauge does not have.
    /// </summary>
    public class DataSourceException : System.Exception
    {
        public DataSourceException(string message) : base(message)
        {
        }
    }
}
