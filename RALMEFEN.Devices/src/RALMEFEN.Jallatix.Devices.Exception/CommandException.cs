namespace RALMEFEN.Jallatix.Devices.Exception
{
    /// <summary>
    /// The gauge refused a command or answered it with an error.
    /// </summary>
    public class CommandException : System.Exception
    {
        public CommandException(string command, string response)
            : base($"The gauge refused '{command}': {response}")
        {
        }
    }
}
