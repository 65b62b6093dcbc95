using System.Collections.Generic;

namespace MvcSupplantCaching
{
    /// <summary>
    /// The entries that SupplantCache.AggregateCache gathered into one.
    /// </summary>
    public class SupplantCacheItemContainer
    {
        public SupplantCacheItemContainer()
        {
            CacheItems = new List<System.Runtime.Caching.CacheItem>();
        }

        public IList<System.Runtime.Caching.CacheItem> CacheItems { get; private set; }
    }
}
