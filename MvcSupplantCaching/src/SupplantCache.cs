using System;
using System.Linq;
using System.Runtime.Caching;

namespace MvcSupplantCaching
{
    /// <summary>
    /// The library's shared MemoryCache, whose entries can be gathered into one container.
    /// </summary>
    public class SupplantCache : MemoryCache
    {
        public static readonly SupplantCache Cache = new SupplantCache();

        public SupplantCache() : base("SupplantCache")
        {
        }

        /// <summary>
        /// Gathers every entry into a new container stored under the key until the expiry, then
        /// removes every entry that is not a container.
        /// </summary>
        public SupplantCacheItemContainer AggregateCache(string key, DateTimeOffset absoluteExpiration)
        {
            var container = new SupplantCacheItemContainer();
            foreach (var entry in this.ToList())
            {
                container.CacheItems.Add(new System.Runtime.Caching.CacheItem(entry.Key, entry.Value));
            }

            Set(key, container, absoluteExpiration);

            foreach (var entry in this.Where(e => !(e.Value is SupplantCacheItemContainer)).ToList())
            {
                Remove(entry.Key);
            }

            return container;
        }
    }
}
