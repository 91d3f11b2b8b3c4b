using System;
using System.Collections.Generic;
using System.Linq;

namespace RepositoryAccess {
    /// <summary>
    /// Wraps an EA.Element and reads it when asked.
    /// </summary>
    public class EAElement : RepositoryItem {
        private readonly EA.Element element;


        public EAElement(EA.Element element, RepositoryItem parent) : base(parent) {
            // Check precondition.
            if (element == null) {
                throw new ArgumentNullException(nameof(element));
            }

            this.element = element;
        }


        [Description("The name of the element.")]
        public string Name {
            get { return element.Name; }
        }


        [Description("The elements nested in this element.")]
        public IReadOnlyList<EAElement> Elements {
            get { return element.Elements.Cast<EA.Element>().Select(e => new EAElement(e, this)).ToList(); }
        }
    }
}
