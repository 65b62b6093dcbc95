using System.Linq;
using System.Web.Mvc;

namespace MvcSupplantCaching
{
    public static class ActionExecutingContextExtensions
    {
        /// <summary>
        /// The output cache key of the action's ISupplantOutputCacheAttribute, or null where the
        /// action has none.
        /// </summary>
        public static string GetOutputCacheKey(this ActionExecutingContext context)
        {
            var attribute = context.ActionDescriptor
                .GetCustomAttributes(typeof(ISupplantOutputCacheAttribute), true)
                .OfType<ISupplantOutputCacheAttribute>()
                .FirstOrDefault();

            return attribute == null ? null : attribute.GetCacheKeyForController(context);
        }
    }
}
