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
            // Add keeps any existing entry under this key rather than overwriting it.
            provider.Add(key, new CacheDependencyItem { RelatedOutputCacheKey = outputCacheKey }, expiry);
        }
    }
}
