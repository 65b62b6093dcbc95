using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace MvcSupplantCaching.UnitTests
{
    /// <summary>
    /// Requests an action with the attribute through MVC's own ControllerActionInvoker over a
    /// real HttpContext, as a web server would.
    /// </summary>
    [TestClass]
    public class SupplantOutputCacheAttributeTest
    {
        public class TestController : Controller
        {
            public static int Runs;

            [SupplantOutputCache(Duration = 300)]
            public ActionResult Index(string id)
            {
                Runs++;
                new OutputCacheManager(HttpContext.Items).AddOutputCacheDependency("attribute-test-dependency");
                return Content("run " + Runs + " for " + id);
            }
        }

        private static string Get(string id)
        {
            // Under Mono a MemoryCache made while HttpContext.Current is set reads web.config,
            // which a hand-made context has none of, so the library's caches are made first.
            RuntimeHelpers.RunClassConstructor(typeof(OutputCache).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(SupplantCache).TypeHandle);

            var output = new StringWriter();
            var httpContext = new HttpContext(new HttpRequest("", "http://localhost/test/index/" + id, ""), new HttpResponse(output));
            var routeData = new RouteData();
            routeData.Values["controller"] = "Test";
            routeData.Values["action"] = "Index";
            routeData.Values["id"] = id;
            var controller = new TestController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(httpContext), routeData, controller);

            // MVC's value providers read HttpContext.Current.
            HttpContext.Current = httpContext;
            try
            {
                new ControllerActionInvoker().InvokeAction(controller.ControllerContext, "Index");
            }
            finally
            {
                HttpContext.Current = null;
            }

            return output.ToString();
        }

        [TestMethod]
        public void CachesOutputUntilDependencyIsRemovedTest()
        {
            Assert.AreEqual("run 1 for 7", Get("7"));
            Assert.AreEqual("run 1 for 7", Get("7"));

            OutputCache.Instance.Remove("attribute-test-dependency");

            Assert.AreEqual("run 2 for 7", Get("7"));
        }
    }
}
