/*
 * Checks how CacheHeadersHelper turns CacheSettings into cache-policy calls on the mocked
 * response. Any and Downstream locations are expected to give public cacheability, and Client and
 * ServerAndClient private, through a shared TestLocation routine.
 */
using System;
using System.Web;
using System.Web.UI;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;

namespace MvcSupplantCaching.UnitTests
{
	[TestClass]
	public partial class CacheHeadersHelperTest : BaseTest
	{
		/// <summary>
		/// Mocked cache policy whose calls the tests inspect; GetObject hands out its object.
		/// </summary>
		private Mock<HttpCachePolicyBase> _cache;

		[TestMethod]
		public void TestLocationAny()
		{
			var settings = new CacheSettings
			{
				Location = OutputCacheLocation.Any
			};

			TestLocation(settings, HttpCacheability.Public);
		}

		[TestMethod]
		public void TestLocationDownstream()
		{
			var settings = new CacheSettings
			{
				Location = OutputCacheLocation.Downstream
			};

			TestLocation(settings, HttpCacheability.Public);
		}
		
		[TestMethod]
		public void TestLocationClient()
		{
			var settings = new CacheSettings
			{
				Location = OutputCacheLocation.Client
			};

			TestLocation(settings, HttpCacheability.Private);
		}

		[TestMethod]
		public void TestLocationServerAndClient()
		{
			var settings = new CacheSettings
			{
				Location = OutputCacheLocation.ServerAndClient
			};

			TestLocation(settings, HttpCacheability.Private);
		}

		[TestMethod]
		public void TestNoStore()
		{
			var settings = new CacheSettings
			{
				Location = OutputCacheLocation.Any
			};

			// The assertion runs only if SetCacheHeaders calls SetNoStore, and then requires
			// settings.NoStore to be true.
			_cache.Setup(r => r.SetNoStore()).Callback(() =>
				{
					Assert.IsTrue(settings.NoStore);
				}
			);

			var helper = new CacheHeadersHelper();
			helper.SetCacheHeaders(HttpResponse.Object, settings);
		}

		private HttpCachePolicyBase GetObject()
		{
			return _cache.Object;
		}
	}
}
