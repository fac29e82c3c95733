/*
 * Declares a tenant row with an int key, audit columns, names, an optional connection string and
 * an active flag.
 */
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;

namespace WeOnlineApp.MultiTenancy
{
    public class Tenant : AuditedEntity<int>, IPassivable
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }

        /// <summary>Encrypted connection string, null for the host database.</summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// New tenants are active unless set otherwise.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }
}
