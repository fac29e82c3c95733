/*
 * Input for editing a tenant, mapped only toward Tenant; it adds the entity Id to the create name
 * rules but carries no email or connection string.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.BaseSystem.Tenants.Dto
{
    [AutoMapTo(typeof(Tenant))]
    public class TenantUpdateDto:EntityDto
    {
        [Required]
        [StringLength(64)]
        [RegularExpression("^[a-zA-Z][a-zA-Z0-9_-]{1,}$")]
        public string TenancyName { get; set; }

        [Required]
        [StringLength(128)]
        public string Name { get; set; }

        public bool IsActive { get; set; }
    }
}
