using System;
using System.Web.Caching;

namespace MvcSupplantCaching.Extensions
{
    /// <summary>
    /// Helpers for storing dependency records alongside page entries in an OutputCacheProvider.
    /// </summary>
    public static class OutputCacheProviderExtensions
    {
        public static void AddOutputCacheDependency(this OutputCacheProvider provider, string key, string outputCacheKey, DateTime expiry)
        {
            // Add keeps a dependency record already under this key and adds this related key to it.
            provider.Add(key, new CacheDependencyItem { RelatedOutputCacheKeys = { outputCacheKey } }, expiry);
        }
    }
}
