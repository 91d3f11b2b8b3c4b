/*
 * Checks signed license keys against this machine, and fetches them from a remote generator or
 * builds a request text for one. StoreLicenseKey decodes a key into LicenseKeyParted and checks
 * its RSA SHA-256 signature over the signed data with the embedded public key. It then requires
 * the product, customer and computer IDs to match and the expiration date not to have passed, and
 * only then sets StoredLicenseKey. DownloadLicenseKey and GetLicenseKeyRequest both send the
 * caller's IDs together with ComputerID, which is read from the WMI system product UUID and cached
 * in _ComputerID after the first success.
 */
using System;
using System.Configuration;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace LicenseKeyManagement
{
    public static class LicenseKeyEngine
    {

        /// <summary>
        /// One provider is shared by every verification, and StoreLicenseKey loads the public key
        /// into it again on each call.
        /// </summary>
        static RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();

        public const string ProductIDRegex = "^[a-z0-9_]+$";
        public const string CustomerIDRegex = "^[a-z0-9_]+$";
        public const string CustomerIDNone = "none";
        /// <summary>
        /// Accepts yyyyMMdd for the years 2000 to 2099, months 01 to 12 and days 01 to 31; the
        /// pattern does not check the day against the month.
        /// </summary>
        public const string ExpirationDateRegex = "^20[0-9]{2}(?:0[1-9]|1[0-2])(?:0[1-9]|1[0-9]|2[0-9]|3[0-1])$";
        public const string FeatureStringRegex = "^[a-z0-9_]+$";
        public const string FeatureStringAll = "all";
        /// <summary>
        /// Matches the form ComputerID produces: 64 lowercase hex characters.
        /// </summary>
        public const string ComputerIDRegex = "^[a-f0-9]{64}$";
        public const string RSAPublicKey = "<RSAKeyValue><Modulus>3TACFRXP7terzp6X++CcaJgM/6PCV+S82b2K93BZ6msiDW" +
            "RGIBIAXEwliTb8vQ6eHFfxh+/M4glrH3dYSlySMABwerk6lTFeNbiQvbQeCAlLeg86Jna3pjmp7qC6WQHvEYaj7tuaNdWKiAZqb" +
            "9IgSGNTTSOXa7OHqdVwfUPbk26qQMZjQY/wReGQtOfcVOfBCGaAwgPU2ZpMaUBXoa98PI8BnWybDdjLeh6z4Xa1x8bIGnDO4yNj" +
            "YzqkErF2vYELV43rZ22EcBTvOOq46B1zJUjApClnRAQzO7lrWFUTJnu/InbtJN19dbW6dBRDARyt2fgm2xW890bZf52sEaQaew==" +
            "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Null unless the most recent StoreLicenseKey call succeeded.
        /// </summary>
        public static LicenseKeyParted StoredLicenseKey { get; private set; }

        static string _ComputerID = null;

        public static void StoreLicenseKey(string productID, string customerID, string licenseKey)
        {
            // Cleared before any check, so a failed call leaves no previously stored key behind.
            StoredLicenseKey = null;

            if (productID == null) { throw new ArgumentNullException("productID"); }
            if (customerID == null) { throw new ArgumentNullException("customerID"); }
            if (licenseKey == null) { throw new ArgumentNullException("licenseKey"); }
            // The patterns are anchored and require at least one character, so an empty string,
            // uppercase letters or a hyphen all fail.
            if (!(new Regex(ProductIDRegex)).Match(productID).Success) { throw new ArgumentException("Invalid format of argument.", "productID"); }
            if (!(new Regex(CustomerIDRegex)).Match(customerID).Success) { throw new ArgumentException("Invalid format of argument.", "customerID"); }

            LicenseKeyParted licenseKeyParted;
            // Any decoding error is replaced by a LicenseKeyException, and the original exception
            // is not kept.
            try { licenseKeyParted = new LicenseKeyParted(licenseKey); }
            catch { throw new LicenseKeyException("Could not decode the license key."); }

            byte[] signatureBytes;
            byte[] signedDataBytes;
            bool verified;
            try
            {

                rsaCSP.FromXmlString(RSAPublicKey);

                // Hex-decodes the signature two characters per byte; for example "0aff" becomes
                // the bytes 0x0A and 0xFF.
                signatureBytes = new byte[licenseKeyParted.Signature.Length / 2];
                for (int i = 0; i < signatureBytes.Length; i++)
                    signatureBytes[i] = Convert.ToByte(licenseKeyParted.Signature.Substring(i * 2, 2), 16);
                signedDataBytes = Encoding.ASCII.GetBytes(licenseKeyParted.SignedData);

                // Hashes the ASCII bytes of SignedData with SHA-256 and checks the signature
                // against that hash, so changing any character of the signed part fails
                // verification.
                verified = rsaCSP.VerifyData(signedDataBytes, new SHA256CryptoServiceProvider(), signatureBytes);

            }
            catch { throw new LicenseKeyException("Could not verify if the signature in the license key is valid or not."); }

            if (!verified) { throw new LicenseKeyException("The signature in the license key is not valid."); }

            if (productID != licenseKeyParted.ProductID) { throw new LicenseKeyException("Product IDs do not match."); }
            if (customerID != licenseKeyParted.CustomerID) { throw new LicenseKeyException("Customer IDs do not match."); }
            // Reading ComputerID can throw a plain Exception here rather than a
            // LicenseKeyException.
            if (ComputerID != licenseKeyParted.ComputerID) { throw new LicenseKeyException("Computer IDs do not match."); }
            DateTime dateNow = DateTime.Now;
            // Compares today's date at midnight, so a key with ExpirationDate 2030-01-15 is still
            // accepted all day on that date and rejected from the next day on.
            if (new DateTime(dateNow.Year, dateNow.Month, dateNow.Day) > licenseKeyParted.ExpirationDate)
            {
                throw new LicenseKeyException("The license key expired on " + licenseKeyParted.ExpirationDate.ToShortDateString() + ".");
            }

            StoredLicenseKey = licenseKeyParted;

        }

        public static string DownloadLicenseKey(string productID, string customerID)
        {

            if (productID == null) { throw new ArgumentNullException("productID"); }
            if (customerID == null) { throw new ArgumentNullException("customerID"); }

            // ServicePointManager is process-wide, so this setting also affects other HTTP
            // requests in the application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The app setting LicenseKeyGeneratorAddress overrides the default base address, and
            // each ID is escaped so that characters such as '/' stay inside its path segment.
            string licenseKeyGeneratorRequest =
                (ConfigurationManager.AppSettings["LicenseKeyGeneratorAddress"] ?? "https://license-key-generator.example") +
                "/api/products/" +
                Uri.EscapeDataString(productID) +
                "/customers/" +
                Uri.EscapeDataString(customerID) +
                "/computers/" +
                Uri.EscapeDataString(ComputerID);

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(licenseKeyGeneratorRequest);

            httpWebRequest.Headers = new WebHeaderCollection();
            httpWebRequest.Headers.Add("x-functions-key", @"YOUR_FUNCTION_KEY");
            httpWebRequest.UserAgent = "LicenseKeyEngine_v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            string responseString;
            // GetResponse throws a WebException for an HTTP error status, so only success
            // responses reach the parser below.
            using (Stream webStream = httpWebRequest.GetResponse().GetResponseStream())
            {
                using (StreamReader webStreamReader = new StreamReader(webStream))
                {
                    responseString = webStreamReader.ReadToEnd();
                }
            }

            // Accepts only a flat JSON object with exactly three string fields, each named
            // shortstatus, longstatus or licensekey; group 2 collects their values in the order
            // they appear.
            Regex regex = new Regex(@"^{(?:\s*\""(shortstatus|longstatus|licensekey)\""\s*:\s*""(.*?)\""\s*,?){3}\s*}$");
            Match match = regex.Match(responseString);
            if (!match.Success) { throw new LicenseKeyException("Could not parse response from the remote server."); }
            // The values are read by position, so the first field is taken as the short status,
            // the second as the long status and the third as the key.
            string licenseKeyGeneratorShortStatus = match.Groups[2].Captures[0].Value;
            string licenseKeyGeneratorLongStatus = match.Groups[2].Captures[1].Value;
            string licenseKeyGeneratorLicenseKey = match.Groups[2].Captures[2].Value;
            // When the status is not "OK", the server's long status becomes the exception message.
            if (licenseKeyGeneratorShortStatus != "OK") { throw new LicenseKeyException(licenseKeyGeneratorLongStatus); }

            return licenseKeyGeneratorLicenseKey;

        }

        public static string GetLicenseKeyRequest (string productID, string customerID)
        {

            if (productID == null) { throw new ArgumentNullException("productID"); }
            if (customerID == null) { throw new ArgumentNullException("customerID"); }

            // Builds three key=value lines, with no newline after the last one.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine ("productid=" + productID);
            sb.AppendLine ("customerid=" + customerID);
            sb.Append ("computerid=" + ComputerID);

            return sb.ToString();

        }

        public static string ComputerID
        {
            get
            {
                // Only a successful lookup is cached; after a failure, the next read runs the WMI
                // query again.
                if (_ComputerID != null)
                {
                    return _ComputerID;
                }
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
                foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                {
                    string computerIDStr = Convert.ToString(managementObject["UUID"]);
                    // The first entry with a non-empty UUID decides the result; a bad UUID throws
                    // rather than moving on to the next entry.
                    if (computerIDStr != null && computerIDStr != "")
                    {
                        Guid computerIDGuid;
                        if (!(Guid.TryParse(computerIDStr, out computerIDGuid)))
                        {
                            throw new Exception ("Could not obtain computer id value (illegal format).");
                        }
                        if (computerIDGuid == Guid.Empty)
                        {
                            throw new Exception ("Could not obtain computer id value (not present).");
                        }
                        // An all-zero UUID and an all-f UUID are both rejected as not being a real
                        // machine ID.
                        if (computerIDGuid == Guid.Parse(new string('f', 32)))
                        {
                            throw new Exception("Could not obtain computer id value (not present, but can be set).");
                        }
                        // Format N gives 32 lowercase hex digits without hyphens, and padding with
                        // zeros brings it to 64; for example 1234abcd-... becomes 32 zeros
                        // followed by "1234abcd...".
                        _ComputerID = computerIDGuid.ToString("N").PadLeft(64, '0');
                        return _ComputerID;
                    }
                }
                throw new Exception ("Could not obtain computer id value (missing or empty).");
            }
        }

    }
}
