using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Web.Models;
using IwbZero.AppServiceBase;
using WeOnlineApp.Basic.SubjectCategory;
using WeOnlineApp.BaseSystem.Query.Dto;
using WeOnlineApp.BaseSystem.Users.Dto;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.TrainingCamp.Dto;
using WeOnlineApp.TrainingCampPlay.Dto;
using WeEngine.Packages;

namespace WeOnlineApp.BaseSystem.Query
{
    /// <summary>
    /// 查询应用服务
    /// </summary>
    public interface IQueryAppService : IApplicationService
    {
        /// <summary>
        /// 获取用户SelectList
        /// </summary>
        /// <returns></returns>
        Task<List<SelectListItem>> GetUserSelectList();

        /// <summary>
        /// 获取用户SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetUserSelectStr();

        /// <summary>
        /// 获取类别SelectList
        /// </summary>
        /// <returns></returns>
        Task<List<SelectListItem>> GetCategorySelectList();

        /// <summary>
        /// 获取类别SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetCategorySelectStr();
        
        /// <summary>
        /// 获取课程状态SelectList
        /// </summary>
        /// <returns></returns>
        Task<List<SelectListItem>> GetCampStateSelectList();

        /// <summary>
        /// 获取课程状态SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetCampStateSelectStr();

        /// <summary>
        /// 获取课程状态SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetCampStateSelectStr(params string[] states);

        /// <summary>
        /// 获取可用课程SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetCanUseCampSelectStr();

        /// <summary>
        /// 获取课程SelectListStr
        /// </summary>
        /// <returns></returns>
        Task<string> GetCampSelectStr(params int[] states);
        
        /// <summary>
        /// 查询系统用户信息
        /// </summary>
        /// <returns></returns>
        Task<PagedResultDto<UserDto>> QueryUsers(IwbPagedRequestDto input);
        
        /// <summary>
        /// 根据场景包编号找到使用场景包的课程列表
        /// </summary>
        /// <returns></returns>
        Task<List<PlayDto>> QueryCampBySc(string no);
        
        /// <summary>
        /// 查询可用课程列表
        /// </summary>
        /// <returns></returns>
        Task<List<PlayDto>> QueryCanUseCamp();

        /// <summary>
        /// 可加入的课程
        /// </summary>
        /// <returns></returns>
        Task<List<PlayDto>> QueryCanJoinCamp();

        /// <summary>
        /// 根据编号获取课程
        /// </summary>
        /// <param name="no">课程编号</param>
        /// <returns></returns>
        Task<CampDto> QueryCampWithStudy(string no);
        
        /// <summary>
        /// 加载场景包预览数据
        /// </summary>
        /// <param name="type">0 通用行为配置 1课程模块配置 2角色配置  3自定义数据定义</param>
        /// <returns></returns>
        Task LoadPackagePre(int type);
        
        /// <summary>
        /// 加载课程预览数据
        /// </summary>
        /// <param name="no">课程编号</param>
        /// <param name="type">0 通用行为配置 1课程模块配置 2角色配置  3自定义数据定义</param>
        /// <returns></returns>
        Task LoadCampPre(string no, int type);
        
        /// <summary>
        /// 根据编号获取课程
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<CampDto> QueryCamp(string no);

        /// <summary>
        /// 根据课堂编号获取课程
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<CampDto> QueryCampByPlay(string no);

        /// <summary>
        /// 根据编号获取课堂
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<CampPlayDto> QueryPlay(string no);
        
        /// <summary>
        /// 获取课堂运行信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<PackageDataNode> GetPlayRunningInfo(string no);

        /// <summary>
        /// 获取当前场景课堂日志
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<List<PlayRoleLogDto>> GetCurrentSceneLog(string no);
        
        /// <summary>
        /// 获取课堂日志
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<List<PlayRoleLogDto>> GetPlayLogs(string no);

        /// <summary>
        /// 获取对话信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<List<PlayRoleLogDto>> GetPlayChats(string no);
        
        /// <summary>
        /// 根据课堂编号获取场景
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<List<SceneDto>> GetPlayScenes(string no);
        
        /// <summary>
        /// 获取课堂场景信息
        /// </summary>
        /// <param name="no"></param>
        /// <param name="scenePath"></param>
        /// <returns></returns>
        Task<SceneDto> GetPlaySceneInfo(string no, string scenePath);
        
        /// <summary>
        /// 获取课堂评分数据
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<PlayScoreDto> GetPlayScoreInfo(string no);

        /// <summary>
        /// 获取子级类别
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<List<JsTreeDto>> GetChildSubjectCategory(EntityDto<string> input);
        
        /// <summary>
        /// 获取场景信息
        /// </summary>
        /// <param name="no">课程编号</param>
        /// <param name="sceneNo">场景编号</param>
        /// <returns></returns>
        [WrapResult(false, true)]
        Task<SceneDto> GetSceneInfo(string no, string sceneNo);
    }
}
