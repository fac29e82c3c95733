/*
 * FunctionsAppService.Refresh clears the cache stored under FunctionCache.
 */
namespace WeOnlineApp
{
    /// <summary>
    /// 缓存名称
    /// </summary>
    public static class CacheName
    {
        public const string FunctionCache = "FunctionCache";
    }
}
