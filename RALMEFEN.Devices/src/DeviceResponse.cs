/*
 * Immutable IResponse that pairs received data with the command that produced it. The one-argument
 * constructor leaves Command null. ToString gives the data's text, or an empty string when Data is
 * null.
 */
namespace RALMEFEN.Devices
{
    public class DeviceResponse : IResponse
    {
        public DeviceResponse(object response) : this(response, null)
        {
        }

        public DeviceResponse(object response,  ICommand command)
        {
            Data = response;
            Command = command;
        }

        public object Data { get; }
        public ICommand Command { get; }

        public override string ToString()
        {
            if (Data != null)
                return Data.ToString();

            return string.Empty;
        }
    }
}
