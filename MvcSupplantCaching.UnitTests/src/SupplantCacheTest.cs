using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace MvcSupplantCaching.UnitTests
{
    using CacheItem = System.Runtime.Caching.CacheItem;

    /// <summary>
    /// Tests for SupplantCache: setting items by CacheItem, by key with a date and by key with a
    /// policy, expiry after a short absolute time, and merging all entries into one combined entry.
    /// </summary>
    [TestClass]
    public class SupplantCacheTest
    {
        #region Fields
        private const string Key = "test-key";
        private const string AggregateKey = "aggregate";
        private SupplantCache _cache;
        /// <summary>
        /// Null selects the default region, which is the one the Set overloads in these tests write
        /// to.
        /// </summary>
        private const string RegionName = null;
        private const int LongExpirationSeconds = 300;
        /// <summary>
        /// Expiry tests block for about this long plus one second each, so raising it slows the
        /// suite.
        /// </summary>
        private const int ShortExpirationTimeSeconds = 2;
        #endregion

        #region Test Helper Methods
        [TestInitialize]
        public void Initialize()
        {
            _cache = SupplantCache.Cache;
        }

        [TestCleanup]
        public void Cleanup()
        {
            // SupplantCache.Cache is shared across tests, so every entry is removed here, or the
            // count checks in the aggregate tests would see items left by earlier tests.
            foreach (KeyValuePair<string, object> item in SupplantCache.Cache)
            {
                SupplantCache.Cache.Remove(item.Key);
            }
        }

        private void SetCacheItemAndValidate(CacheItem item, CacheItemPolicy policy, string regionName = null, bool testExpiration = false)
        {
            _cache.Set(item, policy);
            var actual = _cache.GetCacheItem(item.Key, regionName);
            // Values are compared by reference; the stored object is expected to come back
            // unchanged.
            Assert.IsTrue(item.Key == actual.Key && item.RegionName == actual.RegionName && item.Value == actual.Value);

            if (testExpiration)
            {
                // after item absolute expiration time has passed, verify item no longer in cache
                var sleepMilliseconds = ((policy.AbsoluteExpiration - DateTime.UtcNow).Seconds + 1) * 1000; // sleep 1 second more than expiration time    
                // Wait length example: if the item expires 2 seconds from now this sleeps (2 + 1)
                // * 1000 = 3000 ms. TimeSpan.Seconds keeps only the seconds part (0 to 59) of the
                // remaining time, so expirations a minute or more away come out short.
                Thread.Sleep(sleepMilliseconds);
                actual = _cache.GetCacheItem(item.Key, regionName);
                Assert.IsNull(actual);
            }
        }

        private void SetCacheItemFromKeyAndValidate(CacheItem item, string key, DateTimeOffset absoluteExpiration, string regionName = null, bool testExpiration = false)
        {
            // This overload has no CacheItem, so the key passed in must equal item.Key for the key
            // check in the assertion below to pass.
            _cache.Set(key, item.Value, absoluteExpiration, regionName);
            var actual = _cache.GetCacheItem(key, regionName);
            Assert.IsTrue(item.Key == actual.Key && item.RegionName == actual.RegionName && item.Value == actual.Value);

            if (testExpiration)
            {
                // after item absolute expiration time has passed, verify item no longer in cache
                var sleepMilliseconds = ((absoluteExpiration - DateTime.UtcNow).Seconds + 1) * 1000; // sleep 1 second more than expiration time    
                Thread.Sleep(sleepMilliseconds);
                actual = _cache.GetCacheItem(key, regionName);
                Assert.IsNull(actual);
            }
        }

        private void SetCacheItemFromKeyAndValidate(CacheItem item, string key, CacheItemPolicy policy, string regionName = null, bool testExpiration = false)
        {
            _cache.Set(key, item.Value, policy, regionName);
            var actual = _cache.GetCacheItem(key, regionName);
            Assert.IsTrue(item.Key == actual.Key && item.RegionName == actual.RegionName && item.Value == actual.Value);

            if (testExpiration)
            {
                // after item absolute expiration time has passed, verify item no longer in cache
                var sleepMilliseconds = ((policy.AbsoluteExpiration - DateTime.UtcNow).Seconds + 1) * 1000; // sleep 1 second more than expiration time    
                Thread.Sleep(sleepMilliseconds);
                actual = _cache.GetCacheItem(key, regionName);
                Assert.IsNull(actual);
            }
        }
        #endregion

        #region Test Methods

        [TestMethod]
        public void SupplantCacheSetCacheItemTest()
        {
            var cacheItem = new CacheItem(Key, "blah");
            var policy = new CacheItemPolicy { AbsoluteExpiration = DateTime.UtcNow.AddSeconds(LongExpirationSeconds) };

            // Save and validate, but don't test the actual caching.
            SetCacheItemAndValidate(cacheItem, policy, testExpiration:false );
        }

        [TestMethod]
        public void SupplantCacheWithKeyAndExpirationTest()
        {
            var cacheItem = new CacheItem(Key, "blah");
            SetCacheItemFromKeyAndValidate(cacheItem, Key, DateTime.UtcNow.AddSeconds(ShortExpirationTimeSeconds), testExpiration: true);
        }
        
        [TestMethod]
        public void SupplantCacheWithKeyAndCachePolicyTest()
        {
            var cacheItem = new CacheItem(Key, "blah");
            var policy = new CacheItemPolicy { AbsoluteExpiration = DateTime.UtcNow.AddSeconds(ShortExpirationTimeSeconds) };
            SetCacheItemFromKeyAndValidate(cacheItem, Key, policy, null, true);
        }

        /// <summary>
        /// Adds keyBase0 through keyBase9 with values 0 to 9 and a default policy, which has no
        /// expiration.
        /// </summary>
        private void AddCacheItems(string keyBase)
        {
            for (int i = 0; i < 10; i++)
            {
                _cache.Set(keyBase + i, i, new CacheItemPolicy());
            }
        }
        
        [TestMethod]
        public void AggregateTest()
        {
            CreateAggregateCacheAndValidate();
        }
        
        private void CreateAggregateCacheAndValidate()
        {
            AddCacheItems(Key);
            // Aggregating should collapse every cache entry into the single container stored under
            // AggregateKey, expiring a year from now.
            var items = _cache.AggregateCache(AggregateKey, DateTime.UtcNow.AddYears(1)).CacheItems;
            Assert.IsTrue(_cache.Count() == 1);
            Assert.IsTrue(_cache.Contains(AggregateKey));
            var cacheItem = (SupplantCacheItemContainer)_cache[AggregateKey];
            // Equals on CacheItems compares the stored container's collection with the returned
            // one, so the two are expected to be the same object or to compare equal.
            Assert.IsTrue(cacheItem.CacheItems.Equals(items));
        }

        [TestMethod]
        public void AggregateIgnorePrefixTest()
        {
            CreateAggregateCacheAndValidate(); // 10 items aggregated into one aggregate item, key base: "test-key"
            // These keys start with "test-key", the base of the first batch, so a test that
            // selected entries by key prefix would wrongly catch them. The test expects that not
            // to happen.
            AddCacheItems("test-keytest-key"); // add 10 more, key base based on aggregate key
            // The second aggregation takes in all 10 new items plus the first aggregate entry and
            // leaves the first aggregate stored alongside it, giving a count of 2.
            var items = _cache.AggregateCache("aggregate2", DateTime.UtcNow.AddYears(1)).CacheItems;

            // verify original cache is still the same, except for one more aggregate item
            Assert.IsTrue(_cache.Count() == 2);
            Assert.IsTrue(_cache.Contains(AggregateKey));
            Assert.IsTrue(_cache.Contains("aggregate2"));

            // first aggregate item should only contain test-key0 thru test-key9
            var cacheItem = (SupplantCacheItemContainer)_cache[AggregateKey];
            Assert.IsTrue(!cacheItem.CacheItems.Equals(items));

            // second aggregate items contains everthing
            cacheItem = (SupplantCacheItemContainer)_cache["aggregate2"];
            Assert.IsTrue(cacheItem.CacheItems.Equals(items));
        }
        #endregion
    }
}
