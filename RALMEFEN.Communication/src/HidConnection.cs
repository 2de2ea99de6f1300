/*
 * Identifies a HID device by connection string plus vendor and product id.
 */
namespace RALMEFEN.Communication
{
    public class HidConnection : IConnection
    {
        public string Connection { get; set; }

        public uint VendorId { get; set; }

        public uint ProductId { get; set; }
    }
}
