using System.Text;
using RALMEFEN.Communication;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// Serial link to a TCM test stand. The stand may pad its lines with NUL characters, which the
    /// device's line reader drops.
    /// </summary>
    public class TCMComCommunication : ComCommunication
    {
        public TCMComCommunication(IConnection connection, Encoding communicationEncoding)
            : base(connection, communicationEncoding)
        {
        }
    }
}
