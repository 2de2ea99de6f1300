/*
 * Holds serial-port settings that ComCommunication copies into its SerialPort. The one-argument
 * constructor defaults to 9600 baud, and both constructors set 8 data bits, no parity, one stop
 * bit and no handshake.
 */
using System.IO.Ports;

namespace RALMEFEN.Communication
{
    public class ComPortConnection : IConnection
    {
        public ComPortConnection(string portName)
            : this(portName, 9600)
        {
        }

        public ComPortConnection(string portName, int baudRate)
        {
            Connection = portName;
            BaudRate = baudRate;
            DataBits = 8;
            Handshake = Handshake.None;
            Parity = Parity.None;
            StopBits = StopBits.One;
        }

        public int BaudRate { get; set; }

        public string Connection { get; set; }

        public int DataBits { get; set; }

        public bool DtrEnable { get; set; }

        public Handshake Handshake { get; set; }

        public string NewLine { get; set; }

        public Parity Parity { get; set; }

        public StopBits StopBits { get; set; }
    }
}
