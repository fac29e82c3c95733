namespace WeOnlineApp
{
    /// <summary>Kinds of record for which AppGuidManager issues ids, each with a prefix.</summary>
    public enum DataLibType
    {
        Bas = 1,
        CommonType = 2,
        Question = 3,
        Train = 4,
        CampPlayInfo = 5,
        LocalData = 6
    }
}
