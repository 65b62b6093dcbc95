using System.Web.Mvc;

namespace MvcSupplantCaching
{
    /// <summary>
    /// An action filter that caches the output of the action it is put on.
    /// </summary>
    public interface ISupplantOutputCacheAttribute
    {
        CacheSettings CacheSettings { get; }

        /// <summary>
        /// The output cache key of the request, or null where the request can't be cached.
        /// </summary>
        string GetCacheKeyForController(ActionExecutingContext context);
    }
}
