/*
 * Checks that CacheHeadersHelper marks a Server-only, no-store response as no-cache, sets no max
 * age and sets no-store, by verifying the calls made on a mocked cache policy.
 */
using System.Web;
using System.Web.UI;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;

namespace MvcSupplantCaching.UnitTests
{
	public partial class CacheHeadersHelperTest
	{
		[TestInitialize]
		public void Initialize()
		{
			// A fresh mock for each test keeps the Times.Once counts of one test from carrying
			// into the next.
			_cache = new Mock<HttpCachePolicyBase>();
			HttpResponse.Setup(r => r.Cache).Returns(GetObject);
		}

		[TestMethod]
		public void TestLocationServerNoStore()
		{
			var settings = new CacheSettings
			{
				Location = OutputCacheLocation.Server,
				Duration = 300,
				NoStore = true
			};

			TestLocation(settings, HttpCacheability.NoCache);
			// A response that no one but the server may keep gets no max age.
			_cache.Verify(c => c.SetMaxAge(It.IsAny<System.TimeSpan>()), Times.Never());
			_cache.Verify(c => c.SetNoStore(), Times.Once());
		}

		private void TestLocation(CacheSettings settings, HttpCacheability expected)
		{
			var helper = new CacheHeadersHelper();
			helper.SetCacheHeaders(HttpResponse.Object, settings);

			_cache.Verify(c => c.SetCacheability(expected), Times.Once());
		}
	}
}
