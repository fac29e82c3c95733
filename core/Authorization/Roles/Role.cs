/*
 * Role entity stored per tenant, carrying its display data, a type code and a static flag. It also
 * has a factory for the roles a new tenant starts with.
 */
using System.Collections.Generic;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.Authorization.Roles
{
    public class Role : AuditedEntity<int>, IMayHaveTenant
    {
        public const string AdminRoleName = "Admin";

        public int? TenantId { get; set; }

        public string Name { get; set; }

        public string NormalizedName { get; set; }

        public string DisplayName { get; set; }

        public int RoleType { get; set; }

        public int? AccountType { get; set; }

        public bool IsStatic { get; set; }

        public void SetNormalizedName()
        {
            // Upper-cased with the invariant culture so lookups on NormalizedName do not depend on
            // case or locale; a null Name gives a null NormalizedName.
            NormalizedName = Name?.ToUpperInvariant();
        }

        /// <summary>The static roles every tenant starts with (only Admin).</summary>
        public static List<Role> CreateStaticRoles(int tenantId)
        {
            var admin = new Role
            {
                TenantId = tenantId,
                Name = AdminRoleName,
                DisplayName = AdminRoleName,
                RoleType = 1,
                IsStatic = true
            };
            // Normalized here because RoleManager.CreateAsync stores the role without normalizing
            // it.
            admin.SetNormalizedName();
            return new List<Role> { admin };
        }
    }
}
