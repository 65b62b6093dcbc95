/*
 * Maps an action's cache location to a response cacheability. For public or private responses it
 * also sets Expires and max-age from the duration in seconds. No-store is added separately where
 * asked.
 */
using System;
using System.Web;
using System.Web.UI;

namespace MvcSupplantCaching
{
    /// <summary>
    /// Sets a response's cache headers from an action's cache settings.
    /// </summary>
    public class CacheHeadersHelper
    {
        public void SetCacheHeaders(HttpResponseBase response, CacheSettings settings)
        {
            HttpCacheability cacheability;
            switch (settings.Location)
            {
                case OutputCacheLocation.Any:
                case OutputCacheLocation.Downstream:
                    cacheability = HttpCacheability.Public;
                    break;
                case OutputCacheLocation.Client:
                case OutputCacheLocation.ServerAndClient:
                    cacheability = HttpCacheability.Private;
                    break;
                default:
                    // Server and None: no one but the server may keep the response.
                    cacheability = HttpCacheability.NoCache;
                    break;
            }

            response.Cache.SetCacheability(cacheability);

            if (cacheability != HttpCacheability.NoCache)
            {
                // Expires is an absolute UTC time while max-age is relative: Duration 60 gives now
                // plus 60 seconds and 60 seconds.
                response.Cache.SetExpires(DateTime.UtcNow.AddSeconds(settings.Duration));
                response.Cache.SetMaxAge(TimeSpan.FromSeconds(settings.Duration));
            }

            // NoStore is applied whatever the location, even alongside Public.
            if (settings.NoStore)
            {
                response.Cache.SetNoStore();
            }
        }
    }
}
