// Stands in for classic ABP's Abp.EntityFramework.AbpDbContext (EF6): applies audit fields, soft delete and tenant id on save.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Abp.Timing;

namespace Abp.EntityFramework
{
    /// <summary>
    /// EF6 context base. The unit of work creates it through the container, passing the connection string
    /// as the constructor argument named <c>nameOrConnectionString</c>.
    /// </summary>
    public abstract class AbpDbContext : DbContext
    {
        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public ICurrentUnitOfWorkProvider CurrentUnitOfWorkProvider { get; set; }

        protected AbpDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        protected AbpDbContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
        }

        public override int SaveChanges()
        {
            ApplyAbpConcepts();
            return base.SaveChanges();
        }

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            ApplyAbpConcepts();
            return base.SaveChangesAsync(cancellationToken);
        }

        protected virtual int? CurrentTenantId
        {
            get
            {
                var uow = CurrentUnitOfWorkProvider?.Current;
                return uow != null ? uow.GetTenantId() : AbpSession.TenantId;
            }
        }

        protected virtual void ApplyAbpConcepts()
        {
            // Raises no entity change or domain events, unlike ABP's EF6 context, which triggers
            // them for added, changed and deleted entities.
            ChangeTracker.DetectChanges();
            var userId = AbpSession.UserId;
            foreach (var entry in ChangeTracker.Entries().ToList())
            {
                var entity = entry.Entity;
                switch (entry.State)
                {
                    case EntityState.Added:
                        SetCreation(entity, userId);
                        SetTenantId(entity);
                        break;
                    case EntityState.Modified:
                        SetModification(entity, userId);
                        if (entity is ISoftDelete { IsDeleted: true }) SetDeletion(entity, userId);
                        break;
                    case EntityState.Deleted:
                        if (entity is ISoftDelete softDelete)
                        {
                            entry.State = EntityState.Unchanged;
                            softDelete.IsDeleted = true;
                            SetDeletion(entity, userId);
                            entry.State = EntityState.Modified;
                        }
                        break;
                }
            }
        }

        private static void SetCreation(object entity, long? userId)
        {
            if (entity is IHasCreationTime withTime && withTime.CreationTime == default)
                withTime.CreationTime = Clock.Now;
            if (entity is ICreationAudited audited && audited.CreatorUserId == null)
                audited.CreatorUserId = userId;
        }

        private static void SetModification(object entity, long? userId)
        {
            if (entity is IHasModificationTime withTime) withTime.LastModificationTime = Clock.Now;
            if (entity is IModificationAudited audited) audited.LastModifierUserId = userId;
        }

        private static void SetDeletion(object entity, long? userId)
        {
            if (entity is IHasDeletionTime withTime && withTime.DeletionTime == null) withTime.DeletionTime = Clock.Now;
            if (entity is IDeletionAudited audited && audited.DeleterUserId == null) audited.DeleterUserId = userId;
        }

        private void SetTenantId(object entity)
        {
            var tenantId = CurrentTenantId;
            // An IMustHaveTenant entity still at tenant 0 with no current tenant is left at 0
            // here, where ABP's context throws instead.
            if (entity is IMustHaveTenant must && must.TenantId == 0 && tenantId.HasValue) must.TenantId = tenantId.Value;
            if (entity is IMayHaveTenant may && may.TenantId == null) may.TenantId = tenantId;
        }
    }
}
