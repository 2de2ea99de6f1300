/*
 * Turns strings into Base64-encoded TripleDES ciphertext and back, and converts between plain
 * strings and read-only SecureString instances. Encrypt and Decrypt each build a fresh algorithm
 * object from GetTrippleDESInstance, so both directions share one fixed key, mode and padding.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace RALMEFEN.DeviceAgent.Common
{
    public class DataEncryptor
    {
        private const string EncryptionKey = "ENCRYPTION_KEY16";

        public static TripleDES GetTrippleDESInstance()
        {
            // The constant's UTF-8 bytes become the key, so their length must be a key size
            // TripleDES accepts, or the assignment throws.
            var key = TripleDES.Create("TripleDES");
            key.Key = Encoding.UTF8.GetBytes(EncryptionKey);
            key.Mode = CipherMode.ECB;
            key.Padding = PaddingMode.PKCS7;
            return key;
        }

        /// <summary>
        ///     Encrypts text.
        /// </summary>
        /// <param name="input">Text to encrypt.</param>
        /// <returns>Encrypted string result.</returns>
        public static string Encrypt(string input)
        {
            var inputArray = Encoding.UTF8.GetBytes(input);
            var tripleDES = GetTrippleDESInstance();

            // PKCS7 pads to the 8-byte block size, so 5 input bytes give 8 bytes of ciphertext and
            // 8 input bytes give 16.
            var result = tripleDES.CreateEncryptor().TransformFinalBlock(inputArray, 0, inputArray.Length);
            tripleDES.Clear();
            return Convert.ToBase64String(result, 0, result.Length);
        }

        /// <summary>
        ///     Decrypts text.
        /// </summary>
        /// <param name="input">Text to decrypt.</param>
        /// <returns>Decrypted result.</returns>
        public static string Decrypt(string input)
        {
            var base64 = input;
            // Input that is not valid Base64 throws here. A wrong key or damaged data can throw at
            // the final block when the padding does not check out.
            var inputData = Convert.FromBase64String(base64);
            var tripleDES = GetTrippleDESInstance();

            var result = tripleDES.CreateDecryptor().TransformFinalBlock(inputData, 0, inputData.Length);
            tripleDES.Clear();
            return Encoding.UTF8.GetString(result);
        }

        public static SecureString ToSecureString(string inputString)
        {
            var secureString = new SecureString();
            foreach (var c in inputString) secureString.AppendChar(c);
            secureString.MakeReadOnly();
            return secureString;
        }

        public static string ToInsecureString(SecureString secureString)
        {
            string returnValue;
            // The BSTR is an unmanaged copy, and the finally block zeroes and frees it even if
            // reading it fails.
            var valuePtr = Marshal.SecureStringToBSTR(secureString);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(valuePtr);
            }

            return returnValue;
        }
    }
}
