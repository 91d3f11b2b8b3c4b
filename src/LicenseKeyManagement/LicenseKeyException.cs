using System;

namespace LicenseKeyManagement {
    /// <summary>
    /// Thrown by the template processor when no licence key is stored or the stored key has
    /// expired.
    /// </summary>
    public class LicenseKeyException : Exception {
        /// <summary>
        /// Empty constructor for this class is disabled.
        /// </summary>
        private LicenseKeyException() { }


        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="message">The message that is stored as part of the exception.</param>
        public LicenseKeyException(string message) : base(message) { }
    }
}
