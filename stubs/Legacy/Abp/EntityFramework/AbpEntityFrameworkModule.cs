// Stands in for classic ABP's Abp.EntityFramework module: registers the EF6 unit of work, async executer and repositories.
using System;
using System.Data.Entity;
using System.Linq;
using Abp.Dependency;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Linq;
using Abp.Modules;
using Abp.Reflection;
using Castle.MicroKernel.Registration;

namespace Abp.EntityFramework
{
    [DependsOn(typeof(AbpKernelModule))]
    public class AbpEntityFrameworkModule : AbpModule
    {
        private readonly ITypeFinder _typeFinder;

        public AbpEntityFrameworkModule(ITypeFinder typeFinder)
        {
            _typeFinder = typeFinder;
        }

        public override void Initialize()
        {
            IocManager.IocContainer.Register(
                Component.For<IUnitOfWork, EfUnitOfWork>().ImplementedBy<EfUnitOfWork>().LifestyleTransient().IsDefault(),
                Component.For<IAsyncQueryableExecuter>().ImplementedBy<EfAsyncQueryableExecuter>().LifestyleSingleton().IsDefault());

            foreach (var contextType in _typeFinder.Find(t => typeof(AbpDbContext).IsAssignableFrom(t) && !t.IsAbstract))
            {
                if (!IocManager.IsRegistered(contextType)) IocManager.Register(contextType, DependencyLifeStyle.Transient);
                RegisterRepositories(contextType);
            }
        }

        /// <summary>A repository for the entity of every DbSet property of the context.</summary>
        private void RegisterRepositories(Type contextType)
        {
            // Only properties typed exactly DbSet<T> are matched, so IDbSet<T> properties get no
            // repository, unlike ABP's registrar, which takes both.
            var entityTypes = contextType.GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0])
                .Where(EntityHelper.IsEntity);
            foreach (var entityType in entityTypes)
            {
                var keyType = EntityHelper.GetPrimaryKeyType(entityType);
                Register(typeof(IRepository<,>).MakeGenericType(entityType, keyType),
                    typeof(EfRepositoryBase<,,>).MakeGenericType(contextType, entityType, keyType));
                if (keyType == typeof(int))
                    Register(typeof(IRepository<>).MakeGenericType(entityType),
                        typeof(EfRepositoryBase<,>).MakeGenericType(contextType, entityType));
            }
        }

        private void Register(Type service, Type implementation)
        {
            if (!IocManager.IsRegistered(service))
                IocManager.IocContainer.Register(Component.For(service).ImplementedBy(implementation).LifestyleTransient());
        }
    }
}
