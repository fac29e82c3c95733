using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.BaseSystem.Settings.Dto;

namespace WeOnlineApp.BaseSystem.Settings
{
    /// <summary>
    /// 系统设置实体服务
    /// </summary>
    public interface ISettingsAppService : IIwbZeroAsyncCrudAppService<SettingDto, long, IwbPagedRequestDto, SettingCreateDto, SettingUpdateDto>
    {
        /// <summary>
        /// 设置登录图标
        /// </summary>
        /// <returns></returns>
        Task LoginImage(ImageDto input);
        
        /// <summary>
        /// 设置主页图标
        /// </summary>
        /// <returns></returns>
        Task HomeImage(ImageDto input);

        /// <summary>
        /// 刷新指定缓存
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task CacheRefresh(string id);

        /// <summary>
        /// 语言刷新
        /// </summary>
        void LangRefresh();
    }
}
