using System;
using System.IO;
using System.Text.RegularExpressions;
using LicenseKeyManagement;
using Xunit;

namespace Security.Tests {
    public class ComputerIDTests {
        [Fact]
        public void ComputerIDIsThisMachinesIdPadded() {
            string computerID = LicenseKeyEngine.ComputerID;

            Assert.Equal(new string('0', 32) + File.ReadAllText("/etc/machine-id").Trim(), computerID);
            Assert.Matches(LicenseKeyEngine.ComputerIDRegex, computerID);
        }

        [Fact]
        public void LicenseKeyRequestHasThreeLines() {
            Assert.Equal(string.Join(Environment.NewLine, "productid=product", "customerid=customer", "computerid=" + LicenseKeyEngine.ComputerID),
                LicenseKeyEngine.GetLicenseKeyRequest("product", "customer"));
            Assert.Throws<ArgumentNullException>(() => LicenseKeyEngine.GetLicenseKeyRequest(null, "customer"));
        }
    }
}
