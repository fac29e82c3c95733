/*
 * Handles what trainees do while a drill runs: saving role commands and chat messages as log rows,
 * sending commands to the external engine, and handling players leaving or a drill being stopped.
 * Drills are loaded by number through CacheMangerEx, and logs and players are stored through
 * PlRepository and PuRepository. Each action that changes state saves its changes and then pushes
 * a JSON message over SignalR to the group named by the drill's InvitationCode. Sending a command
 * goes WriteSubmitCmdLog or SubmitCmd, then SubmitSceneCmd, then SubmitPlaySceneCmd. After one
 * engine failure, the shared HasReStart flag allows a single ReStart and retry.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCamp.Dto;
using WeOnlineApp.TrainingCampPlay.Dto;
using AutoMapper;
using Abp.Authorization;
using Abp.AutoMapper;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using IwbZero.AppServiceBase;
using IwbZero.ToolCommon.StringModel;
using IwbZero.Auditing;
using IwbZero.ToolCommon;
using Microsoft.AspNet.SignalR;
using WeOnlineApp.Configuration.Cache;
using Abp.UI;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using WeOnlineApp.Configuration;
using Abp.Auditing;
using WeEngine.CommonDto;
using System.Text.RegularExpressions;

namespace WeOnlineApp.TrainingCampPlay
{
    /// <summary>
    /// 培训营应用服务
    /// </summary>
    public partial class CampPlayAppService :
        IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>, ICampPlayAppService
    {
        /// <summary>
        /// 提交指令记录
        /// </summary>
        /// <param name="input"></param>
        [AbpAllowAnonymous]
        [AuditLog("提交指令")]
        public async Task WriteCmdLog(RunOperationDto input)
        {
            // The drill is looked up by input.GroupNo, which is also stored as the log's PlayNo in
            // SaveCmdLog.
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, input.GroupNo, Repository);
            if (play == null)
            {
                CheckErrors("未查询编号为【" + input.GroupNo + "】到培训营！");
                return;
            }

            if (play.PlayState != (int)PlayStateType.Run)
            {
                CheckErrors("演练未运行！");
            }
            // The log is saved as a Draft and is not yet sent to the engine; SubmitCmd can send it
            // later by its Id.
            var log = await SaveCmdLog(input, play);
            // Broadcasts the draft to everyone in the drill's group so clients can show it with
            // the sender's avatar and real name.
            IwbHubContext.Clients.Group(play.InvitationCode).getCmdLog(JsonObjectHelper.Obj2String(new { log.Id, PlayNo = play.Id, input.BehaviorRole, input.BehaviorWord, log.LogState, AbpSession.AvatarImagePath, AbpSession.RealName }));
        }

        /// <summary>
        /// 提交并下达角色的指令
        /// </summary>
        /// <param name="input"></param>
        [AbpAllowAnonymous]
        [AuditLog("提交并下达指令")]
        public async Task WriteSubmitCmdLog(RunOperationDto input)
        {
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, input.GroupNo, Repository);
            if (play == null)
            {
                CheckErrors("未查询编号为【" + input.GroupNo + "】到培训营！");
                return;
            }

            if (play.PlayState != (int)PlayStateType.Run)
            {
                CheckErrors("演练未运行！");
            }
            // This saves the draft first so it has an Id, then submits it at once. The broadcast
            // therefore carries the Submit state and the scene path.
            var log = await SaveCmdLog(input, play);
            log = await SubmitSceneCmd(log, play, input.ScenePath);
            IwbHubContext.Clients.Group(play.InvitationCode).getCmdLog(JsonObjectHelper.Obj2String(new { log.Id, PlayNo = play.Id, input.BehaviorRole, input.BehaviorWord, log.LogState, AbpSession.AvatarImagePath, AbpSession.RealName, log.ScenePath }));
        }

        /// <summary>
        /// 保存参训人员提交的指令
        /// </summary>
        private async Task<CampPlayLogInfo> SaveCmdLog(RunOperationDto input, CampPlayInfo play)
        {
            // Each role command becomes a RoleCmd row tagged with the drill's current RoundIndex.
            // The score starts at 0 and the user id falls back to 0 for a session without a user.
            var newEntity = new CampPlayLogInfo()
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
                UserId = AbpSession.UserId ?? 0,
                UserName = AbpSession.UserName
            };

            var entity = await PlRepository.InsertAsync(newEntity);
            // Saving here fills in the database Id before the entity is returned. The callers
            // broadcast log.Id, and SubmitPlaySceneCmd embeds it in the command text.
            await CurrentUnitOfWork.SaveChangesAsync();
            return entity;
        }

        /// <summary>
        /// 下发指令
        /// </summary>
        /// <param name="id">日志</param>
        /// <param name="scenePath">指令路径</param>
        [AbpAllowAnonymous]
        [AuditLog("下达指令")]
        public async Task SubmitCmd(int id, string scenePath)
        {
            // The log is found by Id alone, without checking which user wrote it, and the drill is
            // then found through the log's PlayNo.
            var log = await PlRepository.FirstOrDefaultAsync(a => a.Id == id);
            if (log == null)
            {
                CheckErrors("未查询到处理记录！");
                return;
            }

            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, log.PlayNo, Repository);
            if (play == null)
            {
                CheckErrors("未查询编号为【" + log.PlayNo + "】到培训营！");
                return;
            }

            if (play.PlayState != (int)PlayStateType.Run)
            {
                CheckErrors("演练未运行！");
            }

            await SubmitSceneCmd(log, play, scenePath);
        }


        /// <summary>
        /// 下发指令（场景文件）
        /// </summary>
        /// <param name="log"></param>
        /// <param name="scenePath"></param>
        private async Task<CampPlayLogInfo> SubmitSceneCmd(CampPlayLogInfo log, CampPlayInfo play, string scenePath)
        {
            // The log is marked Submit and given the chosen scene path before the engine is
            // called.
            log.LogState = (int)LogStateType.Submit;
            log.ScenePath = scenePath;
            log = await PlRepository.UpdateAsync(log);

            //是否角色扮演
            bool checkRole = StringHelper.UAndT(await SettingManager.GetSettingValueAsync("EVALCHECKROLE")) == "Y" && StringHelper.IsNotEmpty(play.CampInfo.AssessRoleNames);
            // The updated log is returned so WriteSubmitCmdLog can broadcast its new state and
            // path.
            await SubmitPlaySceneCmd(log, play, scenePath,checkRole);

            return log;
        }

        /// <summary>
        /// 下发指令（场景文件）
        /// </summary>
        /// <param name="log"></param>
        /// <param name="scenePath"></param>
        private async Task SubmitPlaySceneCmd(CampPlayLogInfo log, CampPlayInfo play, string scenePath,bool checkRole)
        {
            // Cmd joins the log Id and the message with a pipe, so log 42 with text "evacuate" is
            // sent as "42|evacuate".
            string jsonEntity = JsonObjectHelper.Obj2String(new
            {
                PlayNo = log.PlayNo,
                RoleName = log.RoleName,
                Cmd = $"{log.Id}|{log.LogMessage}",
                ScenePath = scenePath,
                CheckRole = checkRole
            });
            // This is a synchronous POST to the engine's MatchWord endpoint under EngineApiUrl.
            string jsonResult = HttpHelper.RequestPost(EngineApiUrl + "api/services/Engine/Run/MatchWord", jsonEntity);

            // Failure is found by searching the raw response for the exact text "success":false.
            // Any other response counts as success.
            if (jsonResult.Contains("\"success\":false"))
            {
                // A restart is tried only if HasReStart is false. After one restart and retry, a
                // second failure reaches CheckErrors instead of looping.
                bool reStart = !HasReStart;
                if (reStart)
                {
                    reStart = await ReStart(new EntityDto<string>(play.Id));
                }

                if (reStart)
                {
                    // HasReStart is set before the recursive retry, so the nested call cannot
                    // start another restart.
                    HasReStart = true;
                    await SubmitPlaySceneCmd(log, play, scenePath,checkRole);
                }
                else
                {
                    CheckErrors("培训营操作失败！");
                }
            }
            else
            {
                // A success clears the flag, so a later failure may restart the engine once again.
                HasReStart = false;
                //推送提交命令
                IwbHubContext.Clients.Group(play.InvitationCode).getCmdLogSubmit(JsonObjectHelper.Obj2String(new
                {
                    PlayerId = play.Id,
                    LogId = log.Id,
                    ScenePath = log.ScenePath
                }));
            }
        }

        /// <summary>
        /// 更新演练记录
        /// </summary>
        [AbpAllowAnonymous]
        [DisableAuditing]
        public async Task UpdateLog(UpdateLogDto input)
        {
            // The filter on AbpSession.UserId means a user can edit only their own log text. An
            // unknown Id or another user's log is ignored without an error.
            var log = await PlRepository.FirstOrDefaultAsync(a => a.Id == input.Id && a.UserId == AbpSession.UserId);
            if (log != null)
            {
                log.LogMessage = input.Text;
                await PlRepository.UpdateAsync(log);
            }
        }

        /// <summary>
        /// 情景讨论
        /// </summary>
        /// <param name="input"></param>
        [AbpAllowAnonymous]
        [AuditLog("情景讨论")]
        public async Task Chat(ChatDto input)
        {
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, input.Id, Repository);
            if (play == null)
            {
                CheckErrors($"未查询编号为【{input.Id}】到演练！");
                return;
            }
            // Only users with a player row in this drill can chat.
            if (await PuRepository.CountAsync(a => a.PlayNo == play.Id && a.PlayUserId == AbpSession.UserId) == 0)
            {
                CheckErrors("您还未加入到演练！");
                return;
            }
            //将情景讨论信息保存到日志表
            var newEntity = new CampPlayLogInfo()
            {
                CampNo = play.CampNo,
                PlayNo = input.Id,
                LogType = (int)CampPlayLogType.Chat,
                LogCommand = "聊天信息",
                LogState = (int)LogStateType.Draft,
                LogScore = 0,
                LogMessage = input.Msg,
                RoundIndex = play.RoundIndex,
                UserId = AbpSession.UserId ?? 0,
                UserName = AbpSession.UserName
            };

            var entity = await PlRepository.InsertAsync(newEntity);
            // Saving before the broadcast fills in the Id and CreationTime sent to clients.
            await CurrentUnitOfWork.SaveChangesAsync();

            IwbHubContext.Clients.Group(play.InvitationCode).getChat(JsonObjectHelper.Obj2String(new
            {
                Id = entity.Id,
                PlayNo = play.Id,
                AvatarImagePath = AbpSession.AvatarImagePath,
                Word = input.Msg,
                UserId = AbpSession.UserId ?? 0,
                UserName = AbpSession.UserName,
                RealName = AbpSession.RealName,
                CreationTime = entity.CreationTime
            }));
        }

        /// <summary>
        /// 退出演练
        /// </summary>
        /// <param name="no"></param>
        [AbpAllowAnonymous]
        [AuditLog("退出演练")]
        public async Task ExitPlay(String no)
        {
            // The player row is looked up before the drill, so a user who never joined gets "not
            // joined" even when the drill number is also wrong.
            var player = await PuRepository.FirstOrDefaultAsync(a => a.PlayNo == no && a.PlayUserId == AbpSession.UserId);
            if (player == null)
            {
                CheckErrors("您还未参加演练！");
                return;
            }
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, no, Repository);
            if (play == null)
            {
                CheckErrors($"未查询编号为【{no}】到演练！");
                return;
            }
            // The creator's exit decides the fate of the whole drill, while any other player's
            // exit affects only their own row.
            if (player.PlayerType == (int)PlayUserType.Creator)
            {
                // Before the drill starts, the creator leaving deletes every player row and the
                // drill itself, and then tells the group.
                if (play.PlayState == (int)PlayStateType.Ready)
                {
                    await PuRepository.DeleteAsync(a => a.PlayNo == play.Id);
                    await Repository.DeleteAsync(play);
                    //群发提示信息
                    IwbHubContext.Clients.Group(play.InvitationCode).getCreatorExit(JsonObjectHelper.Obj2String(new
                    {
                        PlayNo = play.Id,
                        PlayerId = player.Id,
                        UserName = player.UserName,
                        UserId = player.PlayUserId
                    }));
                }
                else
                {
                    // After the drill has started, the creator leaving is treated as a forced
                    // interrupt (type 2). Players still in Ready become End.
                    await Stop(play, 2);
                }
            }
            else
            {
                // A player who is still Ready in a running drill is marked End instead of deleted,
                // which keeps their participation record. In every other case the row is removed.
                if (play.PlayState == (int)PlayStateType.Run && player.PlayerState == (int)PlayUserStateType.Ready)
                {
                    player.PlayerState = (int)PlayUserStateType.End;
                    await PuRepository.UpdateAsync(player);
                }
                else
                {
                    await PuRepository.DeleteAsync(player);
                }
                // Changes are saved before the getUserExit broadcast goes out.
                await CurrentUnitOfWork.SaveChangesAsync();
                //群发提示信息
                IwbHubContext.Clients.Group(play.InvitationCode).getUserExit(JsonObjectHelper.Obj2String(new
                {
                    PlayNo = play.Id,
                    PlayerId = player.Id,
                    UserName = player.UserName,
                    UserId = player.PlayUserId
                }));
            }
        }

        /// <summary>
        /// 超时演练
        /// </summary>
        /// <param name="no"></param>
        [AbpAllowAnonymous]
        [AuditLog("超时退出演练")]
        public async Task OvertimeExitPlay(String no)
        {
            var player = await PuRepository.FirstOrDefaultAsync(a => a.PlayNo == no && a.PlayUserId == AbpSession.UserId);
            if (player == null)
            {
                CheckErrors("您还未参加演练！");
                return;
            }
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, no, Repository);
            if (play == null)
            {
                CheckErrors($"未查询编号为【{no}】到演练！");
                return;
            }
            // Any player in the drill can trigger a timeout stop for everyone, not only the
            // creator.
            await Stop(play, 1);
        }

        /// <summary>
        /// 停止演练
        /// </summary>
        /// <param name="no"></param>
        /// <param name="type">1=>超时停止;2=>强制中断</param>
        public async Task Stop(String no, int type)
        {
            var entity = await CacheMangerEx.GetPlayInfoAsync(CacheManager, no, Repository);
            if (entity == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }

            // This public overload looks the drill up by number and then hands the entity to the
            // private Stop below.
            if (entity.PlayState != (int)PlayStateType.Ready)
            {
                CheckErrors("演练已运行或结束！");
            }
            await Stop(entity, type);
        }

        /// <summary>
        /// 停止演练
        /// </summary>
        /// <param name="entity">演练记录</param>
        /// <param name="type">1=>超时停止;2=>强制中断</param>
        private async Task Stop(CampPlayInfo entity, int type)
        {
            //流程结束
            entity.PlayState = type == 1 ? (int)PlayStateType.OverTime : (int)PlayStateType.Interrupt;
            // One timestamp is used for both EndDate and the duration, so they agree.
            var now = DateTime.Now;
            entity.EndDate = now;
            // If the drill never got a StartDate, TrainingMinute is 0. Otherwise it is the minutes
            // from the start to now, computed by StringHelper.GetTimeSpanMinute.
            entity.TrainingMinute = entity.StartDate.HasValue ? StringHelper.GetTimeSpanMinute(entity.StartDate.Value, now) : 0;
            await Repository.UpdateAsync(entity);
            // Only players still in Ready are changed; players who already ended or left keep
            // their state.
            var readyUsers = await PuRepository.GetAllListAsync(a => a.PlayNo == entity.Id && a.PlayerState == (int)PlayUserStateType.Ready);
            if (readyUsers.Any())
            {
                foreach (var user in readyUsers)
                {
                    // The player mapping differs from the drill mapping: type 2 gives End and
                    // every other value gives OverTime. So type 1 gives OverTime for both, while
                    // type 3 would give an Interrupt drill with OverTime players.
                    user.PlayerState = type == 2 ? (int)PlayUserStateType.End : (int)PlayUserStateType.OverTime;
                    await PuRepository.UpdateAsync(user);
                }
            }
            // One save commits the drill and all player updates before getPlayStop is sent.
            await CurrentUnitOfWork.SaveChangesAsync();
            IwbHubContext.Clients.Group(entity.InvitationCode).getPlayStop(JsonObjectHelper.Obj2String(new
            {
                PlayNo = entity.Id
            }));
        }

        /// <summary>
        /// 修改日志状态
        /// </summary>
        /// <param name="play"></param>
        /// <returns></returns>
        private async Task ChangeLogState(CampPlayInfo play)
        {
            // Selects role commands in the drill's current round that are still Draft or Submit.
            // Logs from earlier rounds and chat rows are left alone.
            var list = await PlRepository.GetAllListAsync(s => s.PlayNo == play.Id && s.RoundIndex == play.RoundIndex && s.LogType == (int)CampPlayLogType.RoleCmd && (s.LogState == (int)LogStateType.Draft || s.LogState == (int)LogStateType.Submit));
            if (list.Any())
            {
                foreach (var item in list)
                {
                    // Draft becomes WriteOutTimer and Submit becomes SubmitTimer. Because of the
                    // query filter, the final branch that keeps the old state is never reached.
                    item.LogState = item.LogState == (int)LogStateType.Draft ? (int)LogStateType.WriteOutTimer : item.LogState == (int)LogStateType.Submit ? (int)LogStateType.SubmitTimer : item.LogState;
                    await PlRepository.UpdateAsync(item);
                }
            }
        }
    }

}
