/*
 * Input for creating a tenant, mapped one way onto Tenant, with length limits on each text field
 * and a required, pattern-checked tenancy name.
 */
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.BaseSystem.Tenants.Dto
{
    [AutoMapTo(typeof(Tenant))]
    public class TenantCreateDto
    {
        /// <summary>
        /// Must start with a letter followed by at least one letter, digit, underscore or hyphen:
        /// "a" fails, "a1" passes.
        /// </summary>
        [Required]
        [StringLength(64)]
        [RegularExpression("^[a-zA-Z][a-zA-Z0-9_-]{1,}$")]
        public string TenancyName { get; set; }

        [Required]
        [StringLength(128)]
        public string Name { get; set; }

        [StringLength(256)]
        public string AdminEmailAddress { get; set; }

        [MaxLength(1024)]
        public string ConnectionString { get; set; }

        public bool IsActive { get; set; }
    }
}
