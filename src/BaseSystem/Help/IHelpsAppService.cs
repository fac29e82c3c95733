using IwbZero.AppServiceBase;
using WeOnlineApp.BaseSystem.Help.Dto;

namespace WeOnlineApp.BaseSystem.Help
{
    /// <summary>
    /// 系统帮助
    /// </summary>
    public interface IHelpsAppService : IIwbZeroAsyncCrudAppService<SysHelpDto, int, IwbPagedRequestDto, SysHelpCreateDto, SysHelpUpdateDto>
    {
    }
}
