/*
 * Declares an application service contract with two asynchronous operations, a tenant availability
 * check and a registration, each taking and returning DTOs.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using WeOnlineApp.Authorization.Accounts.Dto;

namespace WeOnlineApp.Authorization.Accounts
{
    public interface IAccountAppService : IApplicationService
    {
        Task<IsTenantAvailableOutput> IsTenantAvailable(IsTenantAvailableInput input);

        Task<RegisterOutput> Register(RegisterInput input);
    }
}
