using System;
using NLog;

namespace AltaRo.Framework.Utilities
{
    /// <summary>
    /// Takes the crash reports of the program. There is no crash service here, so a report goes
    /// to the log.
    /// </summary>
    public static class RaygunService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Never throws, so it can be called from any catch block or unhandled-exception handler.
        /// </summary>
        public static void SendInBackground(Exception exception)
        {
            _logger.Error(exception, "Crash report");
        }
    }
}
