using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using MvcSupplantCaching.Extensions;

namespace MvcSupplantCaching
{
    /// <summary>
    /// Adds, reads and removes cached pages, and records the dependencies of the page that the
    /// current request caches.
    /// </summary>
    public class OutputCacheManager
    {
        #region Privates - Constants

        /// <summary>
        /// RequestCache names: the output cache key and the URL of the page that the request
        /// caches, and the start of the name of the dependency record of a URL.
        /// </summary>
        private const string OutputCacheKeyName = "OutputCacheKey";
        private const string OutputCachedUrlName = "OutputCachedUrl";
        private const string DependenciesNamePrefix = "OutputCacheDependencies:";

        #endregion

        #region Privates - Dependents

        private readonly BaseOutputCacheProvider _provider;
        private readonly KeyBuilder _keyBuilder;

        #endregion

        #region Constructors

        /// <summary>
        /// A manager over OutputCache.Instance; in a web request, requestCache is HttpContext.Items.
        /// </summary>
        public OutputCacheManager(IDictionary requestCache)
            : this(OutputCache.Instance, new KeyBuilder())
        {
            RequestCache = requestCache;
        }

        private OutputCacheManager(BaseOutputCacheProvider provider, KeyBuilder keyBuilder)
        {
            _provider = provider;
            _keyBuilder = keyBuilder;
        }

        public static OutputCacheManager GetInstance(BaseOutputCacheProvider provider, KeyBuilder keyBuilder)
        {
            return new OutputCacheManager(provider, keyBuilder);
        }

        #endregion

        #region Properties

        public IDictionary RequestCache { get; private set; }

        #endregion

        #region Dependencies

        /// <summary>
        /// Records the key as a dependency of the page at RequestCache["OutputCachedUrl"]:
        /// removing the key from the provider will remove that page.
        /// </summary>
        public void AddOutputCacheDependency(string key)
        {
            GetDependencies().Add(key);
        }

        /// <summary>
        /// Links every dependency recorded so far for the page to RequestCache["OutputCacheKey"].
        /// </summary>
        public void FinalizeDependencies()
        {
            var outputCacheKey = (string)RequestCache[OutputCacheKeyName];
            foreach (var key in GetDependencies())
            {
                _provider.AddOutputCacheDependency(key, outputCacheKey, DateTime.MaxValue);
            }
        }

        #endregion

        #region Items

        public void AddItem(string key, CacheItem cacheItem, DateTime utcExpiry)
        {
            _provider.Add(key, cacheItem, utcExpiry);
        }

        public CacheItem GetItem(string key)
        {
            return _provider.Get(key) as CacheItem;
        }

        public void RemoveItem(string controllerName, string actionName, RouteValueDictionary routeValues = null)
        {
            _provider.Remove(_keyBuilder.BuildKey(controllerName, actionName, routeValues));
        }

        /// <summary>
        /// Removes every item of the controller and action or, given route values, those whose
        /// keys hold each of them.
        /// </summary>
        public void RemoveItems(string controllerName, string actionName, RouteValueDictionary routeValues = null)
        {
            foreach (var key in _provider.Keys.Where(key => _keyBuilder.IsKeyFor(key, controllerName, actionName, routeValues)))
            {
                _provider.Remove(key);
            }
        }

        #endregion

        #region Private methods

        private ICollection<string> GetDependencies()
        {
            var name = DependenciesNamePrefix + RequestCache[OutputCachedUrlName];
            var dependencies = RequestCache[name] as ICollection<string>;
            if (dependencies == null)
            {
                dependencies = new HashSet<string>();
                RequestCache[name] = dependencies;
            }

            return dependencies;
        }

        #endregion
    }
}
