namespace WeOnlineApp
{
    /// <summary>Account-number counters kept by AppGuidManager.GetGuidFromFileAsync.</summary>
    public enum AppGuidType
    {
        S = 1,
        G = 2
    }
}
