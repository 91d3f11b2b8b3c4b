using System;
using System.Collections.Generic;
using System.Linq;

namespace RepositoryAccess {
    /// <summary>
    /// Wraps an EA.Package and reads it when asked. The caller creates the top-level packages from
    /// the repository's models.
    /// </summary>
    public class EAPackage : RepositoryItem {
        private readonly EA.Package package;


        public EAPackage(EA.Package package, RepositoryItem parent = null) : base(parent) {
            // Check precondition.
            if (package == null) {
                throw new ArgumentNullException(nameof(package));
            }

            this.package = package;
        }


        [Description("The name of the package.")]
        public string Name {
            get { return package.Name; }
        }


        [Description("The GUID of the package.")]
        public string GUID {
            get { return package.PackageGUID; }
        }


        [Description("The packages directly below this package.")]
        public IReadOnlyList<EAPackage> Packages {
            get { return package.Packages.Cast<EA.Package>().Select(p => new EAPackage(p, this)).ToList(); }
        }


        [Description("The elements directly below this package.")]
        public IReadOnlyList<EAElement> Elements {
            get { return package.Elements.Cast<EA.Element>().Select(e => new EAElement(e, this)).ToList(); }
        }


        [Description("The package's own element, or null for a model.")]
        public EAElement Element {
            get { return package.Element == null ? null : new EAElement(package.Element, this); }
        }
    }
}
