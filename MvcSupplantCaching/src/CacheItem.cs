namespace MvcSupplantCaching
{
    /// <summary>
    /// A page's cached output.
    /// </summary>
    public class CacheItem
    {
        public string Content { get; set; }

        public string ContentType { get; set; }
    }
}
