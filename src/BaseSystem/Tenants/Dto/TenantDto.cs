/*
 * Tenant view model mapped both to and from Tenant, carrying the inherited Id and the same name
 * rules the create and update inputs use.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.Domain.Entities;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.BaseSystem.Tenants.Dto
{
    [AutoMap(typeof(Tenant))]
    public class TenantDto : EntityDto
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
