using System;

namespace LicenseKeyManagement {
    /// <summary>
    /// Splits a key of the form 'signed data|signature', where the signed data is
    /// 'product,customer,yyyyMMdd,features,computer'. Any further fields are ignored.
    /// </summary>
    public class LicenseKeyParted {
        // Disables default constructor
        private LicenseKeyParted() { }



        // Properties
        /// <summary>
        /// This property returns the signed data of the license key.
        /// </summary>
        public string SignedData { get; private set; }


        /// <summary>
        /// This property returns the license key, which was used to create this instance.
        /// </summary>
        public string LicenseKey { get; private set; }


        /// <summary>
        /// This property returns the product ID of the license key.
        /// </summary>
        public string ProductID { get; private set; }


        /// <summary>
        /// This property returns the customer ID of the license key.
        /// </summary>
        public string CustomerID { get; private set; }


        /// <summary>
        /// This property returns the expiration date of the license key.
        /// </summary>
        public DateTime ExpirationDate { get; private set; }


        /// <summary>
        /// This property returns the feature string of the license key.
        /// </summary>
        public string FeatureString { get; private set; }


        /// <summary>
        /// This property returns the computer ID of the license key.
        /// </summary>
        public string ComputerID { get; private set; }


        /// <summary>
        /// This property returns the signature of the license key.
        /// </summary>
        public string Signature { get; private set; }


        /// <summary>
        /// A null key throws NullReferenceException and a missing field throws
        /// IndexOutOfRangeException. Non-digit date parts throw FormatException, and an impossible
        /// date throws ArgumentOutOfRangeException.
        /// </summary>
        public LicenseKeyParted(string licenseKey) {
            LicenseKey = licenseKey;

            // Extract signed data.
            SignedData = licenseKey.Split('|')[0];
            ProductID = SignedData.Split(',')[0];
            CustomerID = SignedData.Split(',')[1];

            string expirationDateString = SignedData.Split(',')[2];

            // Extract year.
            int year = int.Parse(expirationDateString.Substring(0, 4));

            // Extract month.
            int month = int.Parse(expirationDateString.Substring(4, 2));

            // Extract day.
            int day = int.Parse(expirationDateString.Substring(6, 2));

            // The date has no time part, so the processor's date-only comparison keeps the key
            // valid through the whole of this day.
            ExpirationDate = new DateTime(year, month, day);

            FeatureString = SignedData.Split(',')[3];
            ComputerID = SignedData.Split(',')[4];

            // Extract signature.
            Signature = licenseKey.Split('|')[1];
        }
    }
}
