using System.Web.UI;

namespace MvcSupplantCaching
{
    /// <summary>
    /// The output cache settings of one action: how long its output is kept, what it varies by
    /// and where it may be cached.
    /// </summary>
    public class CacheSettings
    {
        /// <summary>
        /// How long, in seconds, the output is kept.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Query string or form parameter names, separated by ';', whose values vary the key.
        /// </summary>
        public string VaryByParam { get; set; }

        /// <summary>
        /// The name handed to HttpApplication.GetVaryByCustomString; its result varies the key.
        /// </summary>
        public string VaryByCustom { get; set; }

        public OutputCacheLocation Location { get; set; }

        public bool NoStore { get; set; }
    }
}
