using System;
using System.IO;
using System.Web.Mvc;
using System.Web.UI;

namespace MvcSupplantCaching
{
    /// <summary>
    /// Caches the output of the action it is put on. MVC keeps one instance for many requests,
    /// so what belongs to one request lives in HttpContext.Items.
    /// </summary>
    public class SupplantOutputCacheAttribute : ActionFilterAttribute, ISupplantOutputCacheAttribute
    {
        #region Privates - Constants

        /// <summary>
        /// The HttpContext.Items name of the response's own output while the filter captures it.
        /// </summary>
        private const string ResponseOutputName = "SupplantOutputCacheAttribute.ResponseOutput";

        #endregion

        #region Properties

        /// <summary>
        /// How long, in seconds, the output is kept.
        /// </summary>
        public int Duration { get; set; }

        public string VaryByParam { get; set; }

        public string VaryByCustom { get; set; }

        public OutputCacheLocation Location { get; set; }

        public bool NoStore { get; set; }

        public CacheSettings CacheSettings
        {
            get
            {
                return new CacheSettings
                {
                    Duration = Duration,
                    VaryByParam = VaryByParam,
                    VaryByCustom = VaryByCustom,
                    Location = Location,
                    NoStore = NoStore
                };
            }
        }

        #endregion

        #region Public methods

        public string GetCacheKeyForController(ActionExecutingContext context)
        {
            return new KeyGenerator(new KeyBuilder()).GenerateKey(context, CacheSettings);
        }

        /// <summary>
        /// Serves the cached output where there is one; otherwise starts capturing the output.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var key = GetCacheKeyForController(filterContext);
            if (key == null)
            {
                return;
            }

            var httpContext = filterContext.HttpContext;
            var manager = new OutputCacheManager(httpContext.Items);
            var cacheItem = manager.GetItem(key);
            if (cacheItem != null)
            {
                filterContext.Result = new ContentResult { Content = cacheItem.Content, ContentType = cacheItem.ContentType };
                return;
            }

            manager.RequestCache["OutputCacheKey"] = key;
            manager.RequestCache["OutputCachedUrl"] = httpContext.Request.RawUrl;
            httpContext.Items[ResponseOutputName] = httpContext.Response.Output;
            httpContext.Response.Output = new StringWriter();
        }

        /// <summary>
        /// Writes the captured output to the response and caches it.
        /// </summary>
        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            var httpContext = filterContext.HttpContext;
            var responseOutput = httpContext.Items[ResponseOutputName] as TextWriter;
            if (responseOutput == null)
            {
                return;
            }

            httpContext.Items.Remove(ResponseOutputName);
            var response = httpContext.Response;
            var content = response.Output.ToString();
            response.Output = responseOutput;
            response.Output.Write(content);

            var manager = new OutputCacheManager(httpContext.Items);
            var cacheItem = new CacheItem { Content = content, ContentType = response.ContentType };
            manager.AddItem((string)manager.RequestCache["OutputCacheKey"], cacheItem, DateTime.UtcNow.AddSeconds(Duration));
            manager.FinalizeDependencies();
            new CacheHeadersHelper().SetCacheHeaders(response, CacheSettings);
        }

        #endregion
    }
}
