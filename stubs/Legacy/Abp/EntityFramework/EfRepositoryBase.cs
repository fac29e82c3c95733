// Stands in for classic ABP's EF6 repositories: IRepository over the unit of work's DbContext, honouring ABP's data filters.
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;

namespace Abp.EntityFramework
{
    public class EfRepositoryBase<TDbContext, TEntity, TPrimaryKey> : AbpRepositoryBase<TEntity, TPrimaryKey>
        where TEntity : class, IEntity<TPrimaryKey>
        where TDbContext : DbContext
    {
        private readonly ICurrentUnitOfWorkProvider _unitOfWorkProvider;

        public EfRepositoryBase(ICurrentUnitOfWorkProvider unitOfWorkProvider)
        {
            _unitOfWorkProvider = unitOfWorkProvider;
        }

        public virtual TDbContext Context =>
            (_unitOfWorkProvider.Current as EfUnitOfWork
             ?? throw new AbpException("No EF unit of work is active for " + typeof(TEntity).Name + "'s repository."))
            .GetOrCreateDbContext<TDbContext>();

        /// <summary>
        /// Comes straight from the context unfiltered: this stub applies the soft-delete and tenant
        /// filters only in GetAll, whereas ABP's EF6 context filters every query on the context
        /// itself.
        /// </summary>
        public virtual DbSet<TEntity> Table => Context.Set<TEntity>();

        public override IQueryable<TEntity> GetAll() => ApplyFilters(Table);

        public override Task<IQueryable<TEntity>> GetAllAsync() => Task.FromResult(GetAll());

        public override IQueryable<TEntity> GetAllIncluding(params Expression<Func<TEntity, object>>[] propertySelectors)
        {
            var query = GetAll();
            foreach (var selector in propertySelectors ?? new Expression<Func<TEntity, object>>[0])
                query = query.Include(selector);
            return query;
        }

        public override TEntity Insert(TEntity entity) => Table.Add(entity);

        public override Task<TEntity> InsertAsync(TEntity entity) => Task.FromResult(Insert(entity));

        public override async Task<TPrimaryKey> InsertAndGetIdAsync(TEntity entity)
        {
            Insert(entity);
            if (entity.IsTransient()) await Context.SaveChangesAsync();
            return entity.Id;
        }

        public override TEntity Update(TEntity entity)
        {
            AttachIfNot(entity);
            Context.Entry(entity).State = EntityState.Modified;
            return entity;
        }

        public override Task<TEntity> UpdateAsync(TEntity entity) => Task.FromResult(Update(entity));

        public override void Delete(TEntity entity)
        {
            AttachIfNot(entity);
            Table.Remove(entity);
        }

        public override void Delete(TPrimaryKey id)
        {
            var entity = Table.Local.FirstOrDefault(e => IdEquals(e.Id, id)) ?? FirstOrDefault(id);
            if (entity != null) Delete(entity);
        }

        private static bool IdEquals(TPrimaryKey a, TPrimaryKey b) =>
            System.Collections.Generic.EqualityComparer<TPrimaryKey>.Default.Equals(a, b);

        protected virtual void AttachIfNot(TEntity entity)
        {
            if (!Table.Local.Contains(entity)) Table.Attach(entity);
        }

        /// <summary>ABP's SoftDelete, MustHaveTenant and MayHaveTenant filters, as enabled in the current unit of work.</summary>
        protected virtual IQueryable<TEntity> ApplyFilters(IQueryable<TEntity> query)
        {
            var uow = _unitOfWorkProvider.Current;
            var type = typeof(TEntity);
            var e = Expression.Parameter(type, "e");
            if (typeof(ISoftDelete).IsAssignableFrom(type) && (uow?.IsFilterEnabled(AbpDataFilters.SoftDelete) ?? true))
                query = query.Where(Expression.Lambda<Func<TEntity, bool>>(
                    Expression.Not(Expression.Property(e, nameof(ISoftDelete.IsDeleted))), e));
            if (uow == null) return query;
            var tenant = Expression.Property(Expression.Constant(new TenantValue { TenantId = uow.GetTenantId() }), nameof(TenantValue.TenantId));
            if (typeof(IMustHaveTenant).IsAssignableFrom(type) && uow.IsFilterEnabled(AbpDataFilters.MustHaveTenant))
                query = query.Where(Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(
                    Expression.Convert(Expression.Property(e, nameof(IMustHaveTenant.TenantId)), typeof(int?)), tenant), e));
            if (typeof(IMayHaveTenant).IsAssignableFrom(type) && uow.IsFilterEnabled(AbpDataFilters.MayHaveTenant))
                query = query.Where(Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(
                    Expression.Property(e, nameof(IMayHaveTenant.TenantId)), tenant), e));
            return query;
        }

        private class TenantValue
        {
            public int? TenantId { get; set; }
        }
    }

    public class EfRepositoryBase<TDbContext, TEntity> : EfRepositoryBase<TDbContext, TEntity, int>, IRepository<TEntity>
        where TEntity : class, IEntity<int>
        where TDbContext : DbContext
    {
        public EfRepositoryBase(ICurrentUnitOfWorkProvider unitOfWorkProvider) : base(unitOfWorkProvider)
        {
        }
    }
}
