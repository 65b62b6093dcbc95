namespace MvcSupplantCaching
{
    /// <summary>
    /// Holds the one output cache provider that the library's managers share.
    /// </summary>
    public static class OutputCache
    {
        public static readonly BaseOutputCacheProvider Instance = new BaseOutputCacheProvider();
    }
}
