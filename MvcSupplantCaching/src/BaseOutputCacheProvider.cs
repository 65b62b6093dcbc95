using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Web.Caching;

namespace MvcSupplantCaching
{
    /// <summary>
    /// An in-memory output cache provider over a MemoryCache of its own. An entry that leaves it,
    /// removed or expired, takes the same key out of SupplantCache.Cache and, where the entry is
    /// a CacheDependencyItem, takes its related output cache keys out of this provider.
    /// </summary>
    public class BaseOutputCacheProvider : OutputCacheProvider
    {
        #region Privates - Dependents

        private readonly MemoryCache _cache = new MemoryCache("BaseOutputCacheProvider");

        #endregion

        #region OutputCacheProvider members

        /// <summary>
        /// Stores the entry, but where a CacheDependencyItem is stored under the key, a
        /// CacheDependencyItem added to it only adds its related keys to the stored one.
        /// </summary>
        public override object Add(string key, object entry, DateTime utcExpiry)
        {
            var storedDependency = _cache.Get(key) as CacheDependencyItem;
            var dependency = entry as CacheDependencyItem;
            if (storedDependency != null && dependency != null)
            {
                foreach (var relatedKey in dependency.RelatedOutputCacheKeys)
                {
                    storedDependency.RelatedOutputCacheKeys.Add(relatedKey);
                }

                return storedDependency;
            }

            Set(key, entry, utcExpiry);
            return entry;
        }

        public override object Get(string key)
        {
            return _cache.Get(key);
        }

        public override void Remove(string key)
        {
            _cache.Remove(key);
        }

        public override void Set(string key, object entry, DateTime utcExpiry)
        {
            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = new DateTimeOffset(utcExpiry, TimeSpan.Zero),
                RemovedCallback = OnEntryRemoved
            };
            _cache.Set(key, entry, policy);
        }

        #endregion

        #region Internal members

        /// <summary>
        /// The keys stored now, for OutputCacheManager.
        /// </summary>
        internal IEnumerable<string> Keys
        {
            get { return _cache.Select(entry => entry.Key).ToList(); }
        }

        #endregion

        #region Private methods

        private void OnEntryRemoved(CacheEntryRemovedArguments arguments)
        {
            SupplantCache.Cache.Remove(arguments.CacheItem.Key);

            var dependency = arguments.CacheItem.Value as CacheDependencyItem;
            if (dependency != null)
            {
                foreach (var relatedKey in dependency.RelatedOutputCacheKeys)
                {
                    Remove(relatedKey);
                }
            }
        }

        #endregion
    }
}
