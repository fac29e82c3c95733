namespace WeOnlineApp.Authorization.Accounts.Dto
{
    /// <summary>
    /// The values start at 1, so 0, the default, is not a defined state.
    /// </summary>
    public enum TenantAvailabilityState
    {
        /// <summary>
        /// 可用
        /// </summary>
        Available = 1,

        /// <summary>
        /// 不可用
        /// </summary>
        InActive,

        /// <summary>
        /// 未找到
        /// </summary>
        NotFound
    }
}
