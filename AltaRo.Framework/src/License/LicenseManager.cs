using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using NLog;

namespace AltaRo.Framework.License
{
    /// <summary>
    /// Asks the licence dongle through the native KeyChk call (NativeMethods.KeyChk32/64, picked
    /// by the process bitness). When the call fails, or reports an error because no dongle
    /// answers, the licence is Expired. The function codes and the fields read below are the ones
    /// SecureCommBlock lays out: err_code 0 is success, expire_date holds the end of a time-limited
    /// licence and is empty for a full one.
    /// </summary>
    public sealed class LicenseManager : IDisposable
    {
        private const byte StatusFunction = 0;
        private const byte ActivateFunction = 1;
        private const int CodeLength = 16;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly Lazy<LicenseManager> _instance = new Lazy<LicenseManager>(() => new LicenseManager());
        private readonly object _sync = new object();

        public static LicenseManager Instance => _instance.Value;

        private LicenseManager()
        {
        }

        /// <summary>
        /// Success for a full licence; Trial with the days left for a time-limited one; Expired
        /// when its date has passed or no dongle answers.
        /// </summary>
        public ELicenseStatus Status(out int? expDays)
        {
            expDays = null;
            byte[] block = NewBlock(StatusFunction);
            if (!TryKeyCheck(block, out string error))
            {
                _logger.Debug("License check failed: " + error);
                return ELicenseStatus.Expired;
            }

            string expireDate = ReadText(block, nameof(SecureCommBlock.expire_date), 32);
            if (expireDate.Length == 0)
                return ELicenseStatus.Success;

            if (!DateTime.TryParse(expireDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiry))
            {
                _logger.Debug("License expiry date unreadable: " + expireDate);
                return ELicenseStatus.Expired;
            }

            expDays = (int)(expiry.Date - DateTime.Today).TotalDays;
            return expDays < 0 ? ELicenseStatus.Expired : ELicenseStatus.Trial;
        }

        /// <summary>
        /// Hands the activation code to the dongle, which accepts or refuses it. With no dongle
        /// the code is refused.
        /// </summary>
        public bool IsValidCode(string code, out string detail)
        {
            if (string.IsNullOrWhiteSpace(code) || code.Trim().Length > CodeLength)
            {
                detail = "invalid activation code";
                return false;
            }

            byte[] block = NewBlock(ActivateFunction);
            WriteText(block, nameof(SecureCommBlock.user_data), code.Trim());
            if (!TryKeyCheck(block, out detail))
                return false;

            detail = string.Empty;
            return true;
        }

        /// <summary>
        /// Holds nothing between calls: each check asks the dongle again.
        /// </summary>
        public void Dispose()
        {
        }

        private static byte[] NewBlock(byte function)
        {
            var block = new byte[Marshal.SizeOf(typeof(SecureCommBlock))];
            block[Offset(nameof(SecureCommBlock.func_code))] = function;
            return block;
        }

        private bool TryKeyCheck(byte[] block, out string error)
        {
            lock (_sync)
            {
                IntPtr buffer = Marshal.AllocHGlobal(block.Length);
                try
                {
                    Marshal.Copy(block, 0, buffer, block.Length);
                    var scb = (SecureCommBlock)Marshal.PtrToStructure(buffer, typeof(SecureCommBlock));
                    if (Environment.Is64BitProcess)
                        NativeMethods.KeyChk64(ref scb);
                    else
                        NativeMethods.KeyChk32(ref scb);

                    Marshal.StructureToPtr(scb, buffer, false);
                    Marshal.Copy(buffer, block, 0, block.Length);
                    if (scb.err_code != 0)
                    {
                        error = $"dongle error {scb.err_code} ({scb.err_status1}, {scb.err_status2})";
                        return false;
                    }

                    error = string.Empty;
                    return true;
                }
                catch (Exception ex)
                {
                    // No KeyChk library (or no driver) means no dongle can be asked.
                    error = "no dongle: " + ex.Message;
                    return false;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        private static int Offset(string field) => Marshal.OffsetOf(typeof(SecureCommBlock), field).ToInt32();

        private static string ReadText(byte[] block, string field, int length)
        {
            return Encoding.ASCII.GetString(block, Offset(field), length).TrimEnd('\0', ' ');
        }

        private static void WriteText(byte[] block, string field, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Array.Copy(bytes, 0, block, Offset(field), bytes.Length);
        }
    }
}
