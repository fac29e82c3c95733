/*
 * Declares the audited row that assigns one role to one user, with a nullable tenant id.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.Authorization.Users
{
    public class UserRole : CreationAuditedEntity<long>, IMayHaveTenant
    {
        public int? TenantId { get; set; }

        public long UserId { get; set; }

        public int RoleId { get; set; }
    }
}
