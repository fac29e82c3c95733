using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Web.Models;
using WeEngine.Statistic;

namespace WeOnlineApp.BaseSystem.ExQuery
{
    /// <summary>
    /// 外部调用服务
    /// </summary>
    public interface IExQueryAppService : IApplicationService
    {
        /// <summary>
        /// 统计数据（如：当前在线用户、在线人数）
        /// </summary>
        /// <returns></returns>
        [DontWrapResult]
        Task<StatisticDto> Statistic();
    }
}
