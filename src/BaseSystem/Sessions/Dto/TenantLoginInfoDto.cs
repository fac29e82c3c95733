/*
 * Tenant summary that AutoMapper fills from a Tenant entity, carrying its Id, tenancy name and
 * display name.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.BaseSystem.Sessions.Dto
{
    [AutoMapFrom(typeof(Tenant))]
    public class TenantLoginInfoDto : EntityDto
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }
    }
}
