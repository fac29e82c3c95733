using System;
using System.Linq.Expressions;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.Web.MultiTenancy
{
    /// <summary>
    /// Finds tenants in the Tenant table, so ABP's tenant resolution (the Abp-TenantId header or
    /// cookie of anonymous requests) accepts the tenants that exist.
    /// </summary>
    public class TenantStore : ITenantStore
    {
        private readonly IRepository<Tenant> _tenantRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public TenantStore(IRepository<Tenant> tenantRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _tenantRepository = tenantRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public TenantInfo Find(int tenantId) => Find(t => t.Id == tenantId);

        public TenantInfo Find(string tenancyName) => Find(t => t.TenancyName == tenancyName);

        private TenantInfo Find(Expression<Func<Tenant, bool>> predicate)
        {
            using var uow = _unitOfWorkManager.Begin();
            var tenant = _tenantRepository.FirstOrDefault(predicate);
            uow.Complete();
            return tenant == null ? null : new TenantInfo(tenant.Id, tenant.TenancyName);
        }
    }
}
