// Stands in for the IwbZero framework: a permission granted (or refused) to a user or a role.
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace IwbZero.Authorization.Base.Permissions
{
    public class PermissionSetting : CreationAuditedEntity<long>, IMayHaveTenant
    {
        public int? TenantId { get; set; }

        public string Name { get; set; }

        public bool IsGranted { get; set; } = true;

        /// <summary>Set for a user's grant.</summary>
        public long? UserId { get; set; }

        /// <summary>Set for a role's grant.</summary>
        public int? RoleId { get; set; }
    }
}
