using System;
using LicenseKeyManagement;
using TemplateProcessing;
using Xunit;

namespace Security.Tests {
    public class LicenseKeyTests {
        private static readonly string Signature = new string('0', 512);

        [Fact]
        public void KeyIsSplitIntoItsFieldsAndAMissingFieldThrows() {
            LicenseKeyParted key = new LicenseKeyParted("product,customer,20310215,all,abc|" + Signature);

            Assert.Equal("product,customer,20310215,all,abc", key.SignedData);
            Assert.Equal("product", key.ProductID);
            Assert.Equal("customer", key.CustomerID);
            Assert.Equal(new DateTime(2031, 2, 15), key.ExpirationDate);
            Assert.Equal("all", key.FeatureString);
            Assert.Equal("abc", key.ComputerID);
            Assert.Equal(Signature, key.Signature);
            Assert.Throws<IndexOutOfRangeException>(() => new LicenseKeyParted("product,customer,20310215,all,abc"));
            Assert.Throws<IndexOutOfRangeException>(() => new LicenseKeyParted("product,customer,20310215,all|" + Signature));
        }

        [Fact]
        public void StoreLicenseKeyRefusesBadKeysAndKeepsNone() {
            Assert.Throws<ArgumentException>(() => LicenseKeyEngine.StoreLicenseKey("Product-1", "customer", "x"));
            Assert.Null(LicenseKeyEngine.StoredLicenseKey);

            LicenseKeyException e = Assert.Throws<LicenseKeyException>(() => LicenseKeyEngine.StoreLicenseKey("product", "customer", "not a key"));
            Assert.Equal("Could not decode the license key.", e.Message);
            Assert.Null(LicenseKeyEngine.StoredLicenseKey);

            e = Assert.Throws<LicenseKeyException>(() => LicenseKeyEngine.StoreLicenseKey("product", "customer", "product,customer,20310215,all," + new string('0', 64) + "|" + Signature));
            Assert.Equal("The signature in the license key is not valid.", e.Message);
            Assert.Null(LicenseKeyEngine.StoredLicenseKey);
        }

        [Fact]
        public void VerifyTemplateWithoutKeyThrows() {
            Assert.Throws<LicenseKeyException>(() => new LiquidTemplateProcessor().VerifyTemplate("template.liquid"));
        }
    }
}
