// Stands in for the IwbZero framework: a setting row (definition when TenantId and UserId are empty,
// otherwise the value for that tenant or user).
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace IwbZero.Authorization.Base.SystemInfo
{
    public class SysSetting : AuditedEntity<long>, IMayHaveTenant
    {
        public int? TenantId { get; set; }

        public long? UserId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string DisplayName { get; set; }

        /// <summary>1 = shown to every user in the settings list.</summary>
        public int? Type { get; set; }

        public string Description { get; set; }

        public string Remark { get; set; }
    }
}
