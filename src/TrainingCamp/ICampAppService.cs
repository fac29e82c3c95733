using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.TrainingCamp.Dto;
using WeOnlineApp.TrainingCampPlay.Dto;
using WeEngine.CommonDto;
using WeEngine.CommonDto.WeInfo;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>
    /// 课程实体服务
    /// </summary>
    public interface ICampAppService : IIwbZeroAsyncCrudAppService<CampDto, string, IwbPagedRequestDto, CampCreateDto, CampUpdateDto>
    {
        /// <summary>
        /// 获取场景包SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetPackageSelectStr();
        
        /// <summary>
        /// 获取课程附件列表
        /// </summary>
        /// <returns></returns>
        Task<string> GetAttachSelectStr(string no);

        /// <summary>
        /// 查找课程是否有附件
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<string> CheckAttach(string no);

        /// <summary>
        /// 课程添加附件
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task AttachFile(CampSceneAttachDto input);
        
        /// <summary>
        /// 课程删除附件
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task DeleteAttach(string no);

        /// <summary>
        /// 查询场景附件列表
        /// </summary>
        /// <returns></returns>
        Task<PagedResultDto<CampSceneAttachDto>> GetSceneAttaches(IwbPagedRequestDto input, string no);

        /// <summary>
        /// 取得课程附件列表
        /// </summary>
        /// <returns></returns>
        Task<PagedResultDto<CampAttachDto>> GetAttachFiles(IwbPagedRequestDto input, string no);

        /// <summary>
        /// 获取自定义标签列表
        /// </summary>
        /// <returns></returns>
        Task<CampTagDto> GetBehaviorTags(string no);

        /// <summary>
        /// 保存自定义标签列表
        /// </summary>
        /// <returns></returns>
        Task BehaviorTag(CampTagDto input);
        
        /// <summary>
        /// 获取场景包配置信息
        /// </summary>
        /// <returns></returns>
        Task<PackageSettingDto> GetPackageSetting(string id, string packageNo);
        
        /// <summary>
        /// 获取场景包详情
        /// </summary>
        /// <returns></returns>
        WePackageDetailDto GetPackageDetail(string no);

        /// <summary>
        /// 课程环节切换
        /// </summary>
        /// <returns></returns>
        Task ChangeState(CampStateDto input);
        
        /// <summary>
        /// 对话
        /// </summary>
        /// <param name="input"></param>
        void Chat(ChatDto input);
        
        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<CampInfo> GetEntity(EntityDto<string> input);
        /// <summary>
        /// 根据Id主键获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<CampInfo> GetEntityById(string id);
        /// <summary>
        /// 根据编号获取实体
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<CampInfo> GetEntityByNo(string no);
    }
}
