using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;
using Moq.Protected;

namespace MvcSupplantCaching.UnitTests
{
	[TestClass]
	public class MemoryCacheProviderTest
	{
		/// <summary>
		/// Entries meant to expire within a test use this; the tests then sleep 4 s before
		/// checking.
		/// </summary>
		private const int ShortExpirationSeconds = 1;
		/// <summary>
		/// Long enough that entries never expire while a single test runs.
		/// </summary>
		private const int LongExpirationSeconds = 300;

		private BaseOutputCacheProvider _provider;

		[TestInitialize]
		public void Initialize()
		{
			// A new provider per test keeps entries from one test out of the next.
			_provider = new BaseOutputCacheProvider();
		}

		/// <summary>
		/// Check that we can add to the cache, and still get from the cache
		/// </summary>
		[TestMethod]
		public void AddTest()
		{
			_provider.Add("add-test-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

			var result = (string)_provider.Get("add-test-key");
			Assert.AreEqual("testValue", result);
		}

		/// <summary>
		/// Check that we can expire something from the cache if we specify expiration when we add it
		/// </summary>
		[TestMethod]
		public void AddWithExpirationTest()
		{
			_provider.Add("add-test-expiration-key", "testValue", DateTime.UtcNow.AddSeconds(ShortExpirationSeconds));

			var result = (string)_provider.Get("add-test-expiration-key");

			Assert.AreEqual("testValue", result);

			System.Threading.Thread.Sleep(4000);

			result = (string)_provider.Get("add-test-expiration-key");

			Assert.IsNull(result);
		}

		/// <summary>
		/// Check that our wrapper properly supports the ".Remove" method of removing from the output cache
		/// </summary>
		[TestMethod]
		public void RemoveTest()
		{
			_provider.Add("remove-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

			var result = (string)_provider.Get("remove-key");
			Assert.AreEqual("testValue", result);

			_provider.Remove("remove-key");

			result = (string)_provider.Get("remove-key");
			Assert.IsNull(result);
		}

		/// <summary>
		/// Check that our wrapper properly cleans up the cache when an item with a sliding window is removed from 
		///    the output cache.
		/// </summary>
		[TestMethod]
		public void RemoveCallbackTest()
		{
			// Only the output cache entry gets the short expiry; the secondary cache entry lives
			// 300 s, so its absence later can only come from the output cache's expiry clearing
			// it.
			_provider.Add("remove-callback-key", "testValue", DateTime.UtcNow.AddSeconds(ShortExpirationSeconds));

			var result = (string)_provider.Get("remove-callback-key");
			Assert.AreEqual("testValue", result);

			//artificially add it to the sliding cache
			SupplantCache.Cache.Add("remove-callback-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));
			result = (string)SupplantCache.Cache["remove-callback-key"];
			Assert.AreEqual("testValue", result);

			//wait for the expired item to be removed from the output cache
			System.Threading.Thread.Sleep(4000);

			result = (string)_provider.Get("remove-callback-key");
			Assert.IsNull(result);

			//and check that it was removed from the sliding cache too
			result = (string)SupplantCache.Cache.Get("remove-callback-key");
			Assert.IsNull(result);
		}

		/// <summary>
		/// Check that our wrapper properly supports the ".Set" method of adding a new key
		/// </summary>
		[TestMethod]
		public void SetNewTest()
		{
			_provider.Set("set-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

			var result = (string)_provider.Get("set-key");
			Assert.AreEqual("testValue", result);
		}

		/// <summary>
		/// Check that our wrapper properly supports the ".Set" method of overwriting an existing key
		/// </summary>
		[TestMethod]
		public void SetExistingTest()
		{
			// SetExistingTest reuses "set-key" from SetNewTest; this holds only because each test
			// gets a fresh provider from Initialize.
			_provider.Add("set-key", "testValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

			var result = (string)_provider.Get("set-key");
			Assert.AreEqual("testValue", result);

			_provider.Set("set-key", "newValue", DateTime.UtcNow.AddSeconds(LongExpirationSeconds));

			result = (string)_provider.Get("set-key");
			Assert.AreEqual("newValue", result);
		}

	}
}
