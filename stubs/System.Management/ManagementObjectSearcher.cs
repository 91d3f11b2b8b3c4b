// Stand-in for WMI's System.Management, not WMI: this machine has no WMI, and Mono's
// System.Management throws NotImplementedException. It answers the one query that
// LicenseKeyEngine makes, from this machine's own identifier in /etc/machine-id.
using System.Collections.Generic;
using System.IO;

namespace System.Management {
    public class ManagementObjectSearcher {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString) {
            this.queryString = queryString;
        }

        public IEnumerable<ManagementObject> Get() {
            if (queryString != "SELECT UUID FROM Win32_ComputerSystemProduct") {
                throw new NotSupportedException("Query not known: " + queryString);
            }

            // /etc/machine-id holds 32 hex digits, Linux's counterpart of the product UUID.
            string machineID = File.ReadAllText("/etc/machine-id").Trim();
            ManagementObject product = new ManagementObject();
            product.Properties["UUID"] = Guid.ParseExact(machineID, "N").ToString("D").ToUpperInvariant();
            return new[] { product };
        }
    }


    public class ManagementObject {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName] {
            get { return Properties[propertyName]; }
        }
    }
}
