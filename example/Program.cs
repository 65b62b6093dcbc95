using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace MvcSupplantCaching.Example
{
    /// <summary>
    /// A controller whose action's output is cached for a minute.
    /// </summary>
    public class ProductsController : Controller
    {
        public static bool ActionRan;

        [SupplantOutputCache(Duration = 60)]
        public ActionResult Show(string id)
        {
            ActionRan = true;
            return Content("product " + id + ", rendered at " + DateTime.Now.ToString("HH:mm:ss.fff"));
        }
    }

    /// <summary>
    /// Plays the web server's part: requests /products/show/1 and /products/show/2 twice each
    /// and prints what each request returned and whether the action ran.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Under Mono a MemoryCache made while HttpContext.Current is set reads web.config,
            // which this hand-made context has none of, so the library's caches are made first.
            RuntimeHelpers.RunClassConstructor(typeof(OutputCache).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(SupplantCache).TypeHandle);

            foreach (var id in new[] { "1", "1", "2", "2" })
            {
                ProductsController.ActionRan = false;
                var content = Request(id);
                Console.WriteLine("/products/show/{0} returned \"{1}\"; {2}", id, content,
                    ProductsController.ActionRan ? "the action ran" : "served from the cache, the action did not run");
            }
        }

        private static string Request(string id)
        {
            var output = new StringWriter();
            var httpContext = new HttpContext(new HttpRequest("", "http://localhost/products/show/" + id, ""), new HttpResponse(output));
            var routeData = new RouteData();
            routeData.Values["controller"] = "Products";
            routeData.Values["action"] = "Show";
            routeData.Values["id"] = id;

            HttpContext.Current = httpContext;
            try
            {
                IController controller = new ProductsController();
                controller.Execute(new RequestContext(new HttpContextWrapper(httpContext), routeData));
            }
            finally
            {
                HttpContext.Current = null;
            }

            return output.ToString();
        }
    }
}
