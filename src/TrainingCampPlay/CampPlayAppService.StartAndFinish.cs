/*
 * Starts and finishes a training-camp play and records what roles do during it. Start loads a
 * Ready play with its camp, stops the play's scene push and schedules a delayed push for the
 * camp's course. It then clears the play's running-info cache entry, posts a start package to the
 * engine API and logs the outcome. Finsh closes the play and its playing users in one save, then
 * tells the play's SignalR group it stopped. For a role's scene operation, WriteOperationLog saves
 * a draft log, and SubmitCMD marks it submitted and forwards it with an evaluation-check flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using WeOnlineApp.TrainingCamp;
using Abp.Linq.Extensions;
using IwbZero.AppServiceBase;
using AutoMapper;
using System.Data.Entity;
using IwbZero.ToolCommon.StringModel;
using WeOnlineApp.TrainingCampPlay.Dto;
using Microsoft.AspNet.SignalR;
using System.Threading;
using WeOnlineApp.MqttClient;
using Abp.Timing;
using WeEngine.CommonDto;
using IwbZero.ToolCommon;
using LinqKit;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 演练营培信息数据服务
    /// </summary>
    public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>, ICampPlayAppService
    {
      

        #region 演练开始与完成

        /// <summary>
        /// 写角色处置情景日志
        /// </summary>
        /// <param name="play">演练信息</param>
        /// <param name="input">处置内容</param>
        /// <returns></returns>
        private async Task<CampPlayLogInfo> WriteOperationLog(CampPlayInfo play, RunOperationDto input)
        {
            // Scene operations are RoleCmd logs, and PlayNo comes from the input's GroupNo rather
            // than the play id. UserId falls back to 0 without a session.
            CampPlayLogInfo log = new CampPlayLogInfo()
            {
                CampNo = play.CampNo,
                PlayNo = input.GroupNo,
                LogType = (int)CampPlayLogType.RoleCmd,
                LogCommand = "角色处置情景",
                LogState = (int)LogStateType.Draft,
                LogScore = 0,
                ScenePath = input.ScenePath,
                RoleName = input.BehaviorRole,
                LogMessage = input.BehaviorWord,
                RoundIndex = play.RoundIndex,
                UserId = AbpSession.UserId.GetValueOrDefault(),
                UserName = AbpSession.UserName
            };
            // The log is inserted and saved here, so it is persisted before it is returned to the
            // caller.
            log = await PlRepository.InsertAsync(log);
            await CurrentUnitOfWork.SaveChangesAsync();
            return log;
        }

        /// <summary>
        /// 获取演练开始信息
        /// </summary>
        /// <param name="input">输入项</param>
        /// <returns></returns>
        public async Task Start(EntityDto<string> input)
        {
            //停止现场视图
            CampPlayInfo play = await Repository.GetAllIncluding(a=>a.CampInfo).FirstOrDefaultAsync(a => a.Id == input.Id);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }
            if (play.PlayState != (int)PlayStateType.Ready)
            {
                CheckErrors("演练已运行或结束！");
            }
            // Any scene push already running under this play id is stopped before the engine run
            // starts.
            WeOnlineAppMsgClientManager.StopPushScene(play.Id);

            //查询练习课程信息
            CampInfo camp = play.CampInfo;
            if (camp == null)
            {
                CheckErrors("未查询到课程！");
                return;
            }
            // The course scene push starts on a background task after a 3-second sleep; the task
            // is not awaited, so Start continues at once.
            Task.Factory.StartNew(() => {
                Thread.Sleep(3000);
                WeOnlineAppMsgClientManager.StartPushScene($"course_{camp.CourseNo}");
            });
            // Assessment is automatic only when AssessRoleNames is non-empty, and the roles are
            // split on commas: "A,B" gives roles A and B with AssessAuto true, while null gives an
            // empty list. GroupNos carries just this play's id.
            RunStartPackageDto postModel = new RunStartPackageDto() 
            {
                PackageId = camp.PackageNo,
                AutoNextRound = true,
                AssessAuto =!StringHelper.IsEmpty(camp.AssessRoleNames),
                AssessRoles = camp.AssessRoleNames?.Split(',')?.ToList()??new List<string>(),
                RoundScore = camp.RoundScore,
                Variable = camp.Variable,
                GroupNos = new List<string>(){ play.Id },
                TargetClientId = WeOnlineAppMsgClientManager.GetTargetClient()
            };
            // The play's cached running info is dropped before the run, so no entry from an
            // earlier run remains under this id.
            await CacheManager.GetCache("PlayRunningInfoCache").RemoveAsync(play.Id);
            //启动演练
            string resultContent = HttpHelper.RequestPost($"{EngineApiUrl}api/services/Engine/Run/Start", postModel.Obj2String());
           
            // 返回格式：{ "result":null,"success":false, "error": { "code": 0, "message": "演练PLAY201911281022370001已初始化，请退出修改或演练！","..." },"..."}
            if (resultContent.Contains("\"success\":false"))
            {
              
                // Failure is detected only by the text "success":false in the raw response, as in
                // the sample above, and it is logged before CheckErrors reports it.
                await WriteLog(play, "开始演练", "启动失败", "",0,null);
                CheckErrors("演练启动失败！");
                return;
            }
            else
            {
                // Any other response, including one with no success field, counts as started and
                // is logged with an empty message.
                await WriteLog(play, "开始演练", "", "",0,null);
            }
        }
        /// <summary>
        /// 完成演练
        /// </summary>
        public async Task Finsh(CampPlayInfo entity,int type)
        {
            // Type 1 marks the play OverTime, and every other type marks it Interrupt.
            entity.PlayState = type == 1 ? (int)PlayStateType.OverTime : (int)PlayStateType.Interrupt;
            DateTime now = DateTime.Now;
            entity.EndDate = now;
            // Minutes run from StartDate to the same now stamped as EndDate, and a play with no
            // StartDate records 0.
            entity.TrainingMinute = entity.StartDate.HasValue ? StringHelper.GetTimeSpanMinute(entity.StartDate.Value,now) : 0;
            await Repository.UpdateAsync(entity);
            //终止所有登录者
            List<CampPlayUserInfo> playingUsers = await PuRepository.GetAllListAsync(a => a.PlayNo ==entity.Id && a.PlayerState == (int)PlayUserStateType.Playing);
            if (playingUsers.Any()) 
            {
                foreach (var item in playingUsers)
                {
                    // Users map the other way: type 2 ends them, and any other type, 1 included,
                    // marks them OverTime. Only users still Playing in this play are touched.
                    item.PlayerState = type == 2 ? (int)PlayUserStateType.End : (int)PlayUserStateType.OverTime;
                    await PuRepository.UpdateAsync(item);
                }
            }
            // One save commits the play and user updates together before clients are told.
            await CurrentUnitOfWork.SaveChangesAsync();
            // Clients are reached through the SignalR group named by the play's invitation code,
            // and the play id is sent through Obj2String.
            IwbHubContext.Clients.Group(entity.InvitationCode).getPlayStop(new {id= entity.Id }.Obj2String());
        }

        /// <summary>
        /// This method is not exposed as a remote service, so only server code calls it.
        /// </summary>
        [Abp.Application.Services.RemoteService(false)]
        public async Task<CampPlayLogInfo> SubmitCMD(CampPlayLogInfo log, CampPlayInfo play, string scenePath)
        {
            // The Submit state marks the log as submitted before the scene command is sent.
            log.LogState = (int)LogStateType.Submit;
            log.ScenePath = scenePath;
            log = await PlRepository.UpdateAsync(log);
            string checkRoleSetting = await SettingManager.GetSettingValueAsync("EVALCHECKROLE");
            // The evaluation check needs the EVALCHECKROLE setting to equal Y after UAndT and the
            // camp to have assessor role names; play.CampInfo is dereferenced here.
            bool evalCheck = checkRoleSetting.UAndT() == "Y" && play.CampInfo.AssessRoleNames.IsNotEmpty();
            await SubmitPlaySceneCmd(log, play, scenePath, evalCheck);
            return log;
        }

        #endregion

    }
}
