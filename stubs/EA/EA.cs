// Stand-in for Enterprise Architect's automation interface (Interop.EA), not Enterprise Architect
// itself: this machine has neither Enterprise Architect nor COM. It holds a model in memory with
// only the members that RepositoryAccess, the tests and the example call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace EA {
    /// <summary>
    /// A collection of packages or elements; AddNew makes the kind of object the collection holds.
    /// </summary>
    public class Collection : IEnumerable {
        private readonly List<object> items = new List<object>();
        private readonly Func<string, string, object> create;

        internal Collection(Func<string, string, object> create) {
            this.create = create;
        }

        public object AddNew(string Name, string Type) {
            object item = create(Name, Type);
            items.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator() {
            return items.GetEnumerator();
        }
    }


    public class Repository {
        /// <summary>
        /// The top-level packages; a model has no element of its own.
        /// </summary>
        public Collection Models { get; } = new Collection((name, type) => new Package(name, null));
    }


    public class Package {
        internal Package(string name, Element element) {
            Name = name;
            PackageGUID = Guid.NewGuid().ToString("B").ToUpperInvariant();
            Element = element;
            // A package added under a package gets its own element of type Package.
            Packages = new Collection((n, t) => new Package(n, new Element(n, "Package")));
            Elements = new Collection((n, t) => new Element(n, t));
        }

        public string Name { get; set; }

        public string PackageGUID { get; private set; }

        public Collection Packages { get; private set; }

        public Collection Elements { get; private set; }

        public Element Element { get; private set; }
    }


    public class Element {
        internal Element(string name, string type) {
            Name = name;
            Type = type;
            Elements = new Collection((n, t) => new Element(n, t));
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public Collection Elements { get; private set; }
    }
}
