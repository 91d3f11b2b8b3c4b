namespace RepositoryAccess {
    /// <summary>
    /// An item of the model; Parent is the wrapper that handed it out, and null for a top-level
    /// package.
    /// </summary>
    public abstract class RepositoryItem {
        protected RepositoryItem(RepositoryItem parent) {
            Parent = parent;
        }


        public RepositoryItem Parent { get; private set; }
    }
}
