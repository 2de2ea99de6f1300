/*
 * License check outcomes: success, trial or expired; Success is the zero default.
 */
namespace AltaRo.Framework.License
{
    public enum ELicenseStatus
    {
        Success,
        Trial,
        Expired,
    }
}
