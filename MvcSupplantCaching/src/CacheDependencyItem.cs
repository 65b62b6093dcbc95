using System.Collections.Generic;

namespace MvcSupplantCaching
{
    /// <summary>
    /// A dependency record: removing it from the provider also removes the output cache entries
    /// that depend on it.
    /// </summary>
    public class CacheDependencyItem
    {
        public CacheDependencyItem()
        {
            RelatedOutputCacheKeys = new HashSet<string>();
        }

        /// <summary>
        /// The output cache keys that depend on the record's key.
        /// </summary>
        public ICollection<string> RelatedOutputCacheKeys { get; private set; }
    }
}
