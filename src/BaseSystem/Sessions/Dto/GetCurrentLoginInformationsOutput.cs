/*
 * Pairs the current user and tenant; each stays null when the session has no user or no tenant.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.BaseSystem.Sessions.Dto
{
    public class GetCurrentLoginInformationsOutput
    {
        public UserLoginInfoDto User { get; set; }

        public TenantLoginInfoDto Tenant { get; set; }
    }
}
