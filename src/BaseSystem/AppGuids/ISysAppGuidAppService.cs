/*
 * Declares an application service contract that asynchronously returns an integer number for a
 * given AppGuidType.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.BaseSystem.AppGuids
{
    public interface ISysAppGuidAppService : IApplicationService
    {
        Task<int> GetAppGuid(AppGuidType type);
    }
}
