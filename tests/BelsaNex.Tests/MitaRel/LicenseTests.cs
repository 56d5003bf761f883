/*
 * Tests license loading, expiry, display text and product-version checks. The loading tests write
 * or point at files and expect the constructor to fail. The other tests build a license in memory
 * and set its properties directly.
 */
using System;
using System.IO;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.License;
using Xunit;

namespace BelsaNex.Tests.MitaRel
{
    public class LicenseTests
    {
        const string LICENSE_XML = "<license product=\"BelsaNex\" licenseID=\"L-1\" customer=\"ACME\" expireDate=\"2030-1-5\" productVersion=\"2.1\" />";

        [Fact]
        public void LicenseFileWithForeignSignatureIsRefused()
        {
            string path = Path.Combine(Path.GetTempPath(), "belsanex-test-license.xml");
            File.WriteAllText(path, LICENSE_XML);

            // The XML above carries no signature, and the error is expected to arrive wrapped, so
            // the test reads the innermost message rather than the outer one.
            var ex = Assert.Throws<Exception>(() => new TsLicense(path, Convert.ToBase64String(new byte[128]), false));

            Assert.Equal("Invalid signature", TsExceptionHelpers.GetMostInnerExceptionMessage(ex));
        }

        [Fact]
        public void MissingLicenseFileIsRefused()
        {
            var ex = Assert.Throws<Exception>(() => new TsLicense("/nonexistent/belsanex.lic", "AAAA", true));

            Assert.Contains("does not exist", TsExceptionHelpers.GetMostInnerExceptionMessage(ex));
        }

        [Fact]
        public void ExpiryFollowsExpireDate()
        {
            // A license made with no ExpireDate never expires: it has no remaining time and
            // CheckLicense returns no error text.
            var license = new TsLicense();
            Assert.False(license.HasLicenseExpired());
            Assert.Null(license.CalcExpireTimeSpan());
            Assert.Null(license.CheckLicense());

            license.ExpireDate = DateTime.UtcNow.AddDays(-1);
            Assert.True(license.HasLicenseExpired());
            // Once ExpireDate is in the past, the remaining time is clamped to zero rather than
            // going negative.
            Assert.Equal(TimeSpan.Zero, license.CalcExpireTimeSpan());
            Assert.Equal("License expired", license.CheckLicense());

            license.ExpireDate = DateTime.UtcNow.AddHours(1);
            Assert.False(license.HasLicenseExpired());
            // For an expiry one hour ahead, the test expects a remaining time of 64 to 65 minutes,
            // not 60.
            Assert.InRange(license.CalcExpireTimeSpan().Value, TimeSpan.FromMinutes(64), TimeSpan.FromMinutes(65));
        }

        [Fact]
        public void DisplayStringNamesCustomerOrDemo()
        {
            var license = new TsLicense { Product = "BelsaNex" };
            Assert.Equal("BelsaNex DEMO license.", license.GetDisplayStr(true));

            license.Customer = "ACME";
            license.ExpireDate = new DateTime(2030, 1, 5);
            license.ProductVersion = new TaLicense_ProductVersion { AsString = "2.1" };
            // The expiry date prints as yyyy-MM-dd, and an unset license ID leaves an empty value
            // after its label.
            Assert.Equal("BelsaNex license to ACME. Details: License ID = , Expires on date = 2030-01-05, Product version = 2.1.",
                license.GetDisplayStr(false));
        }

        /// <summary>
        /// A version is accepted when it is not above the licensed one, comparing major, then
        /// minor, then maintenance. A missing part sets no limit, so 2.1 accepts 2.1.9 and an empty
        /// string accepts anything, while 2.1.5 refuses 2.1.9 but accepts 2.0.9.
        /// </summary>
        [Theory]
        [InlineData("2.1", "1.9.7", true)]
        [InlineData("2.1", "2.1.9", true)]
        [InlineData("2.1", "2.2.0", false)]
        [InlineData("2.1.5", "2.1.9", false)]
        [InlineData("2.1.5", "2.0.9", true)]
        [InlineData("2.1.5", "3.0.0", false)]
        [InlineData("", "9.9.9", true)]
        public void ValidateVersionComparesMajorMinorMaintenanceInOrder(string licensed, string version, bool accepted)
        {
            var productVersion = new TaLicense_ProductVersion { AsString = licensed };

            Exception ex = Record.Exception(() => productVersion.ValidateVersion(new Version(version)));

            Assert.Equal(accepted, ex == null);
        }

        [Fact]
        public void AsStringRoundTripsAndClearsMissingParts()
        {
            var productVersion = new TaLicense_ProductVersion { AsString = "2.1.5" };
            Assert.Equal("2.1.5", productVersion.AsString);

            productVersion.AsString = "3";
            Assert.Equal("3", productVersion.AsString);
            // Setting a shorter string clears the parts it does not name instead of keeping the
            // earlier 1 and 5.
            Assert.Null(productVersion.Minor);
            Assert.Null(productVersion.Maintenance);
        }
    }
}
