/*
 * Exercises the output cache provider and the dependency manager together: plain add, get, set and
 * remove, time-based expiry, and dependency tracking, where a dependency key holds a
 * CacheDependencyItem listing output cache keys. The dependency tests first fill the provider and
 * register a dependency on the manager. They then write the current output cache key into the
 * shared dictionary and call FinalizeDependencies to link the two. The expiry tests go on to
 * remove the dependency key and expect every linked output entry to disappear with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace MvcSupplantCaching.UnitTests
{
    /// <summary>
    /// MSTest runs Initialize before each test method, so every test starts with a new manager over
    /// the same static dictionary.
    /// </summary>
    [TestClass]
    public class BaseOutputCacheProviderTest
    {
        #region Privates - Constants

        /// <summary>
        /// Lifetime used by the tests that wait; the 4000 ms sleeps leave three seconds of margin
        /// past this one second, so the second check does not race the cache's own expiry.
        /// </summary>
        const int ShortExpirationSeconds = 1;
        /// <summary>
        /// Five minutes, far longer than any test runs, so entries added with it stay present for
        /// the whole test.
        /// </summary>
        const int LongExpirationSeconds = 300;

        #endregion

        #region Privates - System

        /// <summary>
        /// Static, so the same dictionary is handed to every OutputCacheManager built in Initialize
        /// and keeps its contents between tests. Tests write the OutputCacheKey entry before each
        /// FinalizeDependencies call, and its value is the output cache key the registered
        /// dependencies are then linked to.
        /// </summary>
        static IDictionary DependencyCache = new Dictionary<string, object>();

        #endregion

        #region Privates - Dependents

        BaseOutputCacheProvider _provider;
        OutputCacheManager _manager;

        #endregion

        #region Test preparation and cleanup

        /// <summary>
        /// The provider is read from OutputCache.Instance each time rather than constructed, while
        /// the manager is new each time but wraps the shared static dictionary.
        /// </summary>
        [TestInitialize]
        public void Initialize()
        {
            _provider = OutputCache.Instance;
            _manager = new OutputCacheManager(DependencyCache);

            // Places a root URL in the manager's request cache before any test runs; no test reads
            // it back.
            _manager.RequestCache["OutputCachedUrl"] = "/";
        }

        #endregion

        #region Test Methods

        [TestMethod]
        public void AddTest()
        {
            // The long expiry keeps the entry alive through the immediate Get below.
            _provider.Add("add-test-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

            var result = _provider.Get("add-test-key") as string;

            Assert.AreEqual("testValue", result);
        }

        [TestMethod]
        public void AddWithExpirationTest()
        {
            _provider.Add("add-test-expiration-key", "testValue", DateTime.UtcNow.AddSeconds(ShortExpirationSeconds));

            var result = _provider.Get("add-test-expiration-key") as string;

            Assert.AreEqual("testValue", result);

            // Waits four seconds against a one-second expiry; shortening or removing this sleep
            // would let the next Get run before the entry lapses.
            Thread.Sleep(4000);

            result = _provider.Get("add-test-expiration-key") as string;

            // After expiry Get yields null, which the as-string cast passes through unchanged.
            Assert.IsNull(result);
        }

        [TestMethod]
        public void RemoveTest()
        {
            _provider.Add("remove-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

            var result = _provider.Get("remove-key") as string;

            Assert.AreEqual("testValue", result);

            // Explicit removal must make the key read as null well before its five-minute expiry.
            _provider.Remove("remove-key");

            result = _provider.Get("remove-key") as string;

            Assert.IsNull(result);
        }

        [TestMethod]
        public void RemoveCallbackTest()
        {
            _provider.Add("remove-callback-key", "testValue", DateTime.UtcNow.AddSeconds(ShortExpirationSeconds));

            var result = _provider.Get("remove-callback-key") as string;

            Assert.AreEqual("testValue", result);

            // Puts a second entry under the same key in SupplantCache.Cache with a five-minute
            // expiry, so only the provider entry is due to lapse during the sleep.
            SupplantCache.Cache.Add("remove-callback-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

            result = SupplantCache.Cache["remove-callback-key"] as string;

            Assert.AreEqual("testValue", result);

            Thread.Sleep(4000);

            result = _provider.Get("remove-callback-key") as string;

            Assert.IsNull(result);

            // The test expects this long-lived entry to be gone as well. In other words, the
            // provider entry's expiry is expected to also remove the same key from
            // SupplantCache.Cache, long before that entry's own 300 seconds.
            result = SupplantCache.Cache.Get("remove-callback-key") as string;

            Assert.IsNull(result);
        }

        [TestMethod]
        public void SetNewTest()
        {
            // Set on a key that has no prior Add must still store the value.
            _provider.Set("set-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

            var result = _provider.Get("set-key") as string;

            Assert.AreEqual("testValue", result);
        }

        [TestMethod]
        public void SetExistingTest()
        {
            _provider.Add("set-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

            var result = _provider.Get("set-key") as string;

            Assert.AreEqual("testValue", result);

            // Set on an existing key replaces the value rather than failing or keeping the old
            // one.
            _provider.Set("set-key", "newValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

            result = _provider.Get("set-key") as string;

            Assert.AreEqual("newValue", result);
        }

        [TestMethod]
        public void AddOutputCacheDependencyTest()
        {
            object testValue = new object();

            _provider.Add("testOutputCacheKey", testValue, DateTime.UtcNow.AddMinutes(5));

            var result = _provider.Get("testOutputCacheKey");

            Assert.IsNotNull(result);
            // testValue is a plain object, so AreEqual compares references here and confirms the
            // very instance that was added is returned.
            Assert.AreEqual(result, testValue);

            // Registers testKey as a dependency; the OutputCacheKey entry written next must be in
            // place before FinalizeDependencies is called.
            _manager.AddOutputCacheDependency("testKey");
            DependencyCache["OutputCacheKey"] = "testOutputCacheKey";

            _manager.FinalizeDependencies();

            result = _provider.Get("testKey");

            // After finalizing, the dependency key itself holds a CacheDependencyItem in the
            // provider, and its RelatedOutputCacheKeys names the output entry linked to it.
            Assert.IsInstanceOfType(result, typeof(CacheDependencyItem));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey"));
        }

        [TestMethod]
        public void AddOutputCacheDependenciesTest()
        {
            object testValue = new object();

            _provider.Add("testOutputCacheKey", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey2", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey3", testValue, DateTime.UtcNow.AddMinutes(5));

            var result = _provider.Get("testOutputCacheKey");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey2");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey3");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            // The same key is registered three times. The assertions below only check membership,
            // so they do not show whether duplicates are collapsed.
            _manager.AddOutputCacheDependency("testKey");
            _manager.AddOutputCacheDependency("testKey");
            _manager.AddOutputCacheDependency("testKey");
            DependencyCache["OutputCacheKey"] = "testOutputCacheKey";

            // Each FinalizeDependencies call runs with a different OutputCacheKey, and the item
            // under testKey is expected to collect them all. After the third call it should list
            // testOutputCacheKey, testOutputCacheKey2 and testOutputCacheKey3.
            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey2";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey3";

            _manager.FinalizeDependencies();

            result = _provider.Get("testKey");

            Assert.IsInstanceOfType(result, typeof(CacheDependencyItem));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey2"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey3"));
        }

        [TestMethod]
        public void AddOutputCacheUrlDependencyTest()
        {
            object testValue = new object();

            _provider.Add("testOutputCacheKey", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey2", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey3", testValue, DateTime.UtcNow.AddMinutes(5));

            var result = _provider.Get("testOutputCacheKey");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey2");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey3");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            // A URL-shaped string serves as a dependency key just as testKey does. It is
            // registered only once, yet all three finalize calls link to it, so the test expects
            // the registration to persist across repeated FinalizeDependencies calls on the same
            // manager.
            _manager.AddOutputCacheDependency("/forums/test/123-asdf");
            DependencyCache["OutputCacheKey"] = "testOutputCacheKey";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey2";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey3";

            _manager.FinalizeDependencies();

            // The CacheDependencyItem is looked up in the provider by the URL string itself.
            result = _provider.Get("/forums/test/123-asdf");

            Assert.IsInstanceOfType(result, typeof(CacheDependencyItem));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey2"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey3"));
        }

        [TestMethod]
        public void ExpireOutputCacheDependencyTest()
        {
            object testValue = new object();

            _provider.Add("testOutputCacheKey", testValue, DateTime.UtcNow.AddMinutes(5));

            var result = _provider.Get("testOutputCacheKey");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            _manager.AddOutputCacheDependency("testKey");
            DependencyCache["OutputCacheKey"] = "testOutputCacheKey";

            _manager.FinalizeDependencies();

            result = _provider.Get("testKey");

            Assert.IsInstanceOfType(result, typeof(CacheDependencyItem));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey"));

            // Removing the dependency key is expected to also remove the output entries listed in
            // its CacheDependencyItem, even though testOutputCacheKey still had minutes left.
            _provider.Remove("testKey");

            result = _provider.Get("testOutputCacheKey");

            Assert.IsNull(result);
        }

        [TestMethod]
        public void ExpireOutputCacheDependenciesTest()
        {
            object testValue = new object();

            _provider.Add("testOutputCacheKey", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey2", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey3", testValue, DateTime.UtcNow.AddMinutes(5));

            var result = _provider.Get("testOutputCacheKey");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey2");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey3");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            _manager.AddOutputCacheDependency("testKey");
            DependencyCache["OutputCacheKey"] = "testOutputCacheKey";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey2";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey3";

            _manager.FinalizeDependencies();

            result = _provider.Get("testKey");

            Assert.IsInstanceOfType(result, typeof(CacheDependencyItem));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey2"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey3"));

            // A single Remove on testKey is expected to clear all three linked output entries,
            // each of which still had its five-minute expiry ahead.
            _provider.Remove("testKey");

            result = _provider.Get("testOutputCacheKey");

            Assert.IsNull(result);

            result = _provider.Get("testOutputCacheKey2");

            Assert.IsNull(result);

            result = _provider.Get("testOutputCacheKey3");

            Assert.IsNull(result);
        }

        [TestMethod]
        public void ExpireOutputCacheByUrlTest()
        {
            object testValue = new object();

            _provider.Add("testOutputCacheKey", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey2", testValue, DateTime.UtcNow.AddMinutes(5));
            _provider.Add("testOutputCacheKey3", testValue, DateTime.UtcNow.AddMinutes(5));

            var result = _provider.Get("testOutputCacheKey");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey2");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            result = _provider.Get("testOutputCacheKey3");

            Assert.IsNotNull(result);
            Assert.AreEqual(result, testValue);

            _manager.AddOutputCacheDependency("/forums/test/123-asdf");
            DependencyCache["OutputCacheKey"] = "testOutputCacheKey";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey2";

            _manager.FinalizeDependencies();

            DependencyCache["OutputCacheKey"] = "testOutputCacheKey3";

            _manager.FinalizeDependencies();

            result = _provider.Get("/forums/test/123-asdf");

            Assert.IsInstanceOfType(result, typeof(CacheDependencyItem));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey2"));
            Assert.IsTrue(((CacheDependencyItem)result).RelatedOutputCacheKeys.Contains("testOutputCacheKey3"));

            // Removing by the URL key must clear every output entry linked to that URL, mirroring
            // the removal by testKey in the previous test.
            _provider.Remove("/forums/test/123-asdf");

            result = _provider.Get("testOutputCacheKey");

            Assert.IsNull(result);

            result = _provider.Get("testOutputCacheKey2");

            Assert.IsNull(result);

            result = _provider.Get("testOutputCacheKey3");

            Assert.IsNull(result);
        }

        #endregion
    }
}
