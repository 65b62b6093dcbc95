/*
 * Tests that the output cache manager stores items under keys built by a KeyBuilder and removes
 * them singly or in groups. Each test builds keys with the same KeyBuilder instance the manager
 * received, adds a CacheItem, and checks it can be read back. It then calls a remove method and
 * checks which keys now return null. Group removal is checked with no route values, with a
 * matching subset of route values, and with an action name that only shares a prefix.
 */
using System;
using System.Web.Routing;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace MvcSupplantCaching.UnitTests
{
    [TestClass]
    public class OutputCacheManagerTest
    {
        #region Fields
        private const string _testCacheKey = "testCacheKey";
        private const string _controllerName = "test";
        private const string _actionName = "index";
        /// <summary>
        /// Five minutes from now, so no entry expires while a test is still reading it back.
        /// </summary>
        private const int LongExpirationSeconds = 300;
        private KeyBuilder _keyBuilder;
        private OutputCacheManager _manager;
        /// <summary>
        /// Shared and static; RemoveItemsTest copies it rather than mutating it, so other tests
        /// still see the single pair.
        /// </summary>
        private static readonly RouteValueDictionary RouteValues = new RouteValueDictionary
        {
            {"testKey", "testValue"}
        };
        #endregion

        #region Test Helper Methods

        [TestInitialize]
        public void Initialize()
        {
            _keyBuilder = new KeyBuilder();
            // The manager and BuildCacheKey share one KeyBuilder, which the tests rely on for keys
            // built here to match those the manager derives inside RemoveItem and RemoveItems.
            _manager = OutputCacheManager.GetInstance(OutputCache.Instance, _keyBuilder);
        }

        [TestCleanup]
        public void Cleanup()
        {
            _manager = null;
        }

        private string BuildCacheKey(string controllerName, string actionName, RouteValueDictionary routeValues = null)
        {
            return _keyBuilder.BuildKey(controllerName, actionName, routeValues);
        }

        /// <summary>
        /// Every add is followed by a read-back, so a failed store is reported at the add rather
        /// than later as a false pass on removal.
        /// </summary>
        private void AddItemAndVerify(CacheItem cacheItem, string cacheKey, int? expirationSeconds = null)
        {
            // The expiry is absolute and in UTC; when expirationSeconds is null it falls back to
            // LongExpirationSeconds.
            _manager.AddItem(cacheKey, cacheItem, DateTime.UtcNow.AddSeconds(expirationSeconds ?? LongExpirationSeconds));
            var actual = _manager.GetItem(cacheKey);
            Assert.AreEqual(cacheItem, actual);
        }

        /// <summary>
        /// The key is built before removal so the null check targets exactly the entry RemoveItem
        /// should have derived from the same controller, action and route values.
        /// </summary>
        private void RemoveItemAndVerify(string controllerName, string actionName, RouteValueDictionary routeValues = null)
        {
            var key = BuildCacheKey(controllerName, actionName, routeValues);
            _manager.RemoveItem(controllerName, actionName, routeValues);
            var item = _manager.GetItem(key);
            Assert.IsNull(item);
        }
        #endregion

        #region Test Methods

        [TestMethod]
        public void AddItemTest()
        {
            var cacheItem = new CacheItem
            {
                Content = "test content",
                ContentType = "text/html"
            };
            AddItemAndVerify(cacheItem, _testCacheKey);
        }

        [TestMethod]
        public void RemoveItemTest()
        {
            var cacheItem = new CacheItem
            {
                Content = "test content",
                ContentType = "text/html"
            };

            var key = BuildCacheKey(_controllerName, _actionName, RouteValues);
            AddItemAndVerify(cacheItem, key);
            RemoveItemAndVerify(_controllerName, _actionName, RouteValues);
        }

        [TestMethod]
        public void RemoveItemsTest()
        {
            var cacheItem = new CacheItem
            {
                Content = "test content",
                ContentType = "text/html"
            };

            // add items to cache and then remove them using controller & action
            var key1 = BuildCacheKey(_controllerName, _actionName);
            var key2 = BuildCacheKey(_controllerName, _actionName, RouteValues);
            AddItemAndVerify(cacheItem, key1);
            AddItemAndVerify(cacheItem, key2);
            // Without route values, both key1 (no route values) and key2 (with the testKey pair)
            // are expected to go.
            _manager.RemoveItems(_controllerName, _actionName);
            var actualCacheItem = _manager.GetItem(key1);
            Assert.IsNull(actualCacheItem);
            actualCacheItem = _manager.GetItem(key2);
            Assert.IsNull(actualCacheItem);

            // add items to cache and then remove them using controller, action and route data
            var routeValues = new RouteValueDictionary
            {
                {"item-b", "item B"}
            };
            var key3 = BuildCacheKey(_controllerName, _actionName, routeValues);
            var key4 = BuildCacheKey(_controllerName, _actionName, RouteValues);
            AddItemAndVerify(cacheItem, key3);
            AddItemAndVerify(cacheItem, key4);
            // Only key3 carries the item-b pair, so only key3 is expected to go.
            _manager.RemoveItems(_controllerName, _actionName, routeValues);
            actualCacheItem = _manager.GetItem(key3);
            Assert.IsNull(actualCacheItem);
            actualCacheItem = _manager.GetItem(key4);
            Assert.IsNotNull(actualCacheItem);     // shouldn't be removed due to route key mismatch

            // add another cache item and remove cache items with route values that will match first item's cache key
            var key5 = BuildCacheKey(_controllerName, _actionName, RouteValues);

            // create new KeyValue Collection and add an extra item
            routeValues = new RouteValueDictionary(RouteValues);
            // Built from a copy of RouteValues, so key6 holds testKey plus another-key, a superset
            // of what is later passed to RemoveItems.
            routeValues.Add("another-key", "another value");
            var key6 = BuildCacheKey(_controllerName, _actionName, routeValues);

            AddItemAndVerify(cacheItem, key5);
            AddItemAndVerify(cacheItem, key6);
            _manager.RemoveItems(_controllerName, _actionName, RouteValues);

            actualCacheItem = _manager.GetItem(key5);
            Assert.IsNull(actualCacheItem);     // removed
            actualCacheItem = _manager.GetItem(key6);
            // key6 is removed even though it has an extra pair, showing that an entry goes when
            // its route values include every pair passed.
            Assert.IsNull(actualCacheItem);
        }

        [TestMethod]
        public void RemoveItemsKeepsActionsThatStartTheSameTest()
        {
            var cacheItem = new CacheItem
            {
                Content = "test content",
                ContentType = "text/html"
            };

            // indexall starts with index, and the assertion below checks that removing the index
            // action does not take this entry with it.
            var otherActionKey = BuildCacheKey(_controllerName, _actionName + "all", RouteValues);
            AddItemAndVerify(cacheItem, BuildCacheKey(_controllerName, _actionName, RouteValues));
            AddItemAndVerify(cacheItem, otherActionKey);
            _manager.RemoveItems(_controllerName, _actionName);
            Assert.IsNotNull(_manager.GetItem(otherActionKey));
        }
        #endregion
    }
}
