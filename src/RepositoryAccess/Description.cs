using System;

namespace RepositoryAccess {
    /// <summary>
    /// Marks a property that templates may read, with the text that describes it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Description : Attribute {
        public Description(string text) {
            Text = text;
        }


        public string Text { get; private set; }
    }
}
