using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCampPlay.Dto;
using WeEngine.CommonDto;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 课堂应用服务
    /// </summary>
    public interface ICampPlayAppService : IIwbZeroAsyncCrudAppService<CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>
    {
        /// <summary>
        /// 创建课堂
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<string> CreatePlay(CampPlayCreateDto input);
        /// <summary>
        /// 检查课堂是否正在进行中
        /// </summary>
        /// <param name="playNo"></param>
        /// <returns></returns>
        Task<bool> CheckIsRun(string playNo);
        /// <summary>
        /// 获取进行中的课堂
        /// </summary>
        /// <returns></returns>
        Task<string> GetRunPlay();
        
        /// <summary>
        /// 根据课堂入口码获取课堂编号
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<string> GetPlayNoByCode(string code);

        /// <summary>
        /// 根据入口码获取课堂详情
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<CampPlayDto> GetPlayByCode(string code);
        
        /// <summary>
        /// 获取用户课堂信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<CampPlayUserDto> GetPlayUser(string no);
        
        /// <summary>
        /// 获取课堂用户列表
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<List<CampPlayUserDto>> GetPlayUsers(string no);

        /// <summary>
        /// 加入Play
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Join(EntityDto<string> input);

        /// <summary>
        /// 设置课堂角色准备状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Ready(PlayRoleDto input);
        
        /// <summary>
        /// 取消准备
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task CancelReady(EntityDto<string> input);

        /// <summary>
        /// 获取结果反馈
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        bool StartFeedback(string no);

        /// <summary>
        /// 开始课堂
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Start(EntityDto<string> input);
        
        /// <summary>
        /// 重新开始
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<bool> ReStart(EntityDto<string> input);
        
        /// <summary>
        /// 下一回合
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task NextRound(EntityDto<string> input);

        /// <summary>
        /// 下一流程节点
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task NextFlowNode(EntityDto<string> input);

        /// <summary>
        /// 写录入日志
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task WriteCmdLog(RunOperationDto input);
        
        /// <summary>
        /// 写提交日志
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task WriteSubmitCmdLog(RunOperationDto input);
        
        /// <summary>
        /// 提交指令
        /// </summary>
        /// <param name="id"></param>
        /// <param name="scenePath"></param>
        /// <returns></returns>
        Task SubmitCmd(int id, string scenePath);

        /// <summary>
        /// 更新日志
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task UpdateLog(UpdateLogDto input);

        /// <summary>
        /// 对话
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Chat(ChatDto input);

        /// <summary>
        /// 退出课堂
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task ExitPlay(string no);
        
        /// <summary>
        /// 倒计时判断退出课堂
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task OvertimeExitPlay(string no);
        
        /// <summary>
        /// Play结束
        /// </summary>
        /// <param name="no"></param>
        /// <param name="type">1 结束 2 中止</param>
        /// <returns></returns>
        Task Stop(string no, int type);
        
        /// <summary>
        /// 获取历史课堂
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<PagedResultDto<PlayHistoryDto>> GetHistoryPlay(IwbPagedRequestDto input);
        
        /// <summary>
        /// 获取报告
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<PlayReportDto> GetReportPlay(string no);
        
        /// <summary>
        /// 获取课堂数据
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<PlayReportDto> GetPlayData(string no);
        
        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<CampPlayInfo> GetEntity(EntityDto<string> input);
        /// <summary>
        /// 根据Id主键获取实体
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<CampPlayInfo> GetEntityById(string id);
        /// <summary>
        /// 根据编号获取实体
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        Task<CampPlayInfo> GetEntityByNo(string no);
    }
}
