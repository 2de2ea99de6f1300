using RALMEFEN.DeviceAgent.Common;
using Xunit;

namespace RALMEFEN.DeviceAgent.Common.Tests
{
    public class DataEncryptorTests
    {
        // A text encrypted for the device agent decrypts back to itself, and another text
        // gives another cipher.
        [Fact]
        public void EncryptedText_DecryptsBack_AndAnotherTextGivesAnotherCipher()
        {
            var cipher = DataEncryptor.Encrypt("operator:Jürgen");

            Assert.NotEqual("operator:Jürgen", cipher);
            Assert.Equal("operator:Jürgen", DataEncryptor.Decrypt(cipher));
            Assert.NotEqual(cipher, DataEncryptor.Encrypt("operator:Jurgen"));
        }
    }
}
