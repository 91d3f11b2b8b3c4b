using System;
using System.Diagnostics;
using LicenseKeyManagement;
using Xunit;

namespace Security.Tests {
    public class DownloadLicenseKeyTests {
        [Fact]
        public void RefusalBecomesTheException() {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "LicenseKeyGenerator.exe http://127.0.0.1:8321/") {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };

            using (Process server = Process.Start(startInfo)) {
                try {
                    // The stand-in prints its first line once it listens.
                    server.StandardOutput.ReadLine();

                    LicenseKeyException e = Assert.Throws<LicenseKeyException>(() => LicenseKeyEngine.DownloadLicenseKey("product_1", "customer_2"));
                    Assert.Equal("No licence key is issued for product product_1 and customer customer_2.", e.Message);
                }
                finally {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void NullCustomerThrowsBeforeAnyRequest() {
            Assert.Throws<ArgumentNullException>(() => LicenseKeyEngine.DownloadLicenseKey("product_1", null));
        }
    }
}
