using IwbZero.AppServiceBase;
using WeOnlineApp.BaseSystem.Tenants.Dto;

namespace WeOnlineApp.BaseSystem.Tenants
{
    /// <summary>
    /// 租户管理
    /// </summary>
    public interface ITenantsAppService : IIwbZeroAsyncCrudAppService<TenantDto, int, IwbPagedRequestDto, TenantCreateDto, TenantUpdateDto>
    {
    }
}
