/*
 * Checks that, with no dongle attached, LicenseManager reports the licence status as expired.
 */
using AltaRo.Framework.License;
using Xunit;

namespace DradeLix.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void With_no_dongle_the_licence_is_expired()
        {
            Assert.Equal(ELicenseStatus.Expired, LicenseManager.Instance.Status(out _));
        }
    }
}
