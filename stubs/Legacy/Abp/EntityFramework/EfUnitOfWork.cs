// Stands in for classic ABP's EF6 unit of work: one DbContext per unit of work and context type, saved on complete.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;

namespace Abp.EntityFramework
{
    public class EfUnitOfWork : UnitOfWorkBase
    {
        private readonly IIocResolver _iocResolver;
        private readonly Dictionary<Type, DbContext> _contexts = new Dictionary<Type, DbContext>();

        public EfUnitOfWork(IIocResolver iocResolver, IConnectionStringResolver connectionStringResolver,
            IUnitOfWorkDefaultOptions defaultOptions, IUnitOfWorkFilterExecuter filterExecuter)
            : base(connectionStringResolver, defaultOptions, filterExecuter)
        {
            _iocResolver = iocResolver;
        }

        public virtual TDbContext GetOrCreateDbContext<TDbContext>() where TDbContext : DbContext
        {
            if (!_contexts.TryGetValue(typeof(TDbContext), out var context))
            {
                var nameOrConnectionString = ResolveConnectionString(new ConnectionStringResolveArgs(null));
                context = _iocResolver.Resolve<TDbContext>(new { nameOrConnectionString });
                _contexts[typeof(TDbContext)] = context;
            }
            return (TDbContext)context;
        }

        /// <summary>
        /// Opens no transaction, unlike ABP's EF6 unit of work, which starts one when the unit of
        /// work is transactional, so each context's save here commits on its own.
        /// </summary>
        protected override void BeginUow()
        {
        }

        public override void SaveChanges()
        {
            foreach (var context in _contexts.Values) context.SaveChanges();
        }

        public override async Task SaveChangesAsync()
        {
            foreach (var context in _contexts.Values) await context.SaveChangesAsync();
        }

        protected override void CompleteUow() => SaveChanges();

        protected override Task CompleteUowAsync() => SaveChangesAsync();

        protected override void DisposeUow()
        {
            foreach (var context in _contexts.Values)
            {
                // entities handed out after the unit of work then leave unloaded navigations empty
                context.Configuration.LazyLoadingEnabled = false;
                _iocResolver.Release(context);
            }
            _contexts.Clear();
        }
    }
}
