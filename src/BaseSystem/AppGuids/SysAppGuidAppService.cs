/*
 * Returns an integer number for an AppGuidType by delegating to
 * AppGuidManager.GetGuidFromFileAsync. Callers must be authenticated, and each call runs inside a
 * unit of work without audit logging.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Domain.Uow;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.BaseSystem.AppGuids
{
    /// <summary>
    /// 编号管理
    /// </summary>
    [AbpAuthorize]
    public class SysAppGuidAppService : IwbAppServiceBase, ISysAppGuidAppService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SysAppGuidAppService() : base() { }

        /// <summary>
        /// 根据类型获取编号
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        [UnitOfWork]
        [DisableAuditing]
        public async Task<int> GetAppGuid(AppGuidType type)
        {
            // The result comes straight from the manager, with no validation or caching added
            // here.
            return await AppGuidManager.GetGuidFromFileAsync(type);
        }
    }
}
