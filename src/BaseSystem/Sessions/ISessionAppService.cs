/*
 * Application service contract with one asynchronous call that yields the current login
 * information output.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using WeOnlineApp.BaseSystem.Sessions.Dto;

namespace WeOnlineApp.BaseSystem.Sessions
{
    public interface ISessionAppService : IApplicationService
    {
        Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations();
    }
}
