/*
 * Looks up, creates and deletes tenants through one repository. Creation first looks the tenancy
 * name up, and it refuses a name already in use.
 */
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.UI;

namespace WeOnlineApp.MultiTenancy
{
    public class TenantManager : DomainService
    {
        private readonly IRepository<Tenant> _tenantRepository;

        public TenantManager(IRepository<Tenant> tenantRepository)
        {
            _tenantRepository = tenantRepository;
        }

        public Task<Tenant> FindByTenancyNameAsync(string tenancyName)
        {
            return _tenantRepository.FirstOrDefaultAsync(t => t.TenancyName == tenancyName);
        }

        public async Task<Tenant> GetByIdAsync(int id)
        {
            // A missing id throws a user-facing error that names the id instead of returning null.
            return await _tenantRepository.FirstOrDefaultAsync(id) ?? throw new UserFriendlyException($"未查询到编号为【{id}】的租户！");
        }

        /// <summary>Adds the tenant; its tenancy name must be new.</summary>
        public async Task CreateAsync(Tenant tenant)
        {
            // Uniqueness is checked by a query before the insert; an exact match on the tenancy
            // name blocks creation.
            if (await FindByTenancyNameAsync(tenant.TenancyName) != null)
            {
                throw new UserFriendlyException($"租户名【{tenant.TenancyName}】已被使用！");
            }
            await _tenantRepository.InsertAsync(tenant);
        }

        public Task DeleteAsync(Tenant tenant)
        {
            return _tenantRepository.DeleteAsync(tenant);
        }
    }
}
