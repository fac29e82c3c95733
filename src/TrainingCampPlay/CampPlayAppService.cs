/*
 * Manages play records and the participant rows tied to them. Besides basic CRUD and select-list
 * output, it creates a play with its creator as the first participant and handles join, ready and
 * cancel-ready for the current session user; those three changes are pushed over SignalR to the
 * group named by the play's invitation code. The run-control methods load the play through
 * CacheMangerEx, post commands to an engine HTTP API whose base URL comes from settings, and write
 * logs. When the engine reports failure, NextRound and NextFlowNode restart once through ReStart
 * and retry. The HasReStart flag, shared by both, limits this to one restart.
 */
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.AutoMapper;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using Abp.Runtime.Caching;
using Abp.Runtime.Session;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using WeOnlineApp.Hubs;
using WeOnlineApp.MqttClient;
using WeOnlineApp.TrainingCamp;
using WeEngine.CommonDto;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero.ToolCommon;
using IwbZero.ToolCommon.StringModel;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.Configuration;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.TrainingCampPlay.Dto;

namespace WeOnlineApp.TrainingCampPlay
{
    [AbpAuthorize()]
    [AuditLog("演练营信息")]
    public partial class CampPlayAppService : IwbAsyncCrudAppService<CampPlayInfo, CampPlayDto, string, IwbPagedRequestDto, CampPlayCreateDto, CampPlayUpdateDto>, ICampPlayAppService
    {
        /// <summary>
        /// Create and CreatePlay fill input.Id themselves from AppGuidManager before saving, so the
        /// key does not depend on a generated value.
        /// </summary>
        protected override bool KeyIsAuto { get; set; }

        /// <summary>
        /// Resolves the hub context for IwbHub once from GlobalHost, so this service can push
        /// messages to SignalR clients from ordinary service calls.
        /// </summary>
        public CampPlayAppService(ICacheManager cacheManager,IRepository<CampPlayInfo, string> repository, IRepository<CampPlayUserInfo> puRepository, IRepository<User, long> userRepository, IRepository<CampPlayLogInfo> plRepository, IRepository<CampInfo, string> campRepository, IRepository<CampPlayScoreInfo> psRepository) : base(repository)
        {
            PuRepository = puRepository;
            UserRepository = userRepository;
            PlRepository = plRepository;
            CampRepository = campRepository;
            PsRepository = psRepository;
            CacheManager = cacheManager;
            IwbHubContext = GlobalHost.ConnectionManager.GetHubContext<IwbHub>();
            HasReStart = false;
        }

        /// <summary>
        /// NextPlayRound and NextPlayFlowNode share this flag. It is set after a restart succeeds
        /// and the retry begins, so a failed retry does not restart again. Any successful engine
        /// call clears it.
        /// </summary>
        private bool HasReStart { set; get; }

        protected IHubContext IwbHubContext { get; }

        /// <summary>
        /// Read from the "WEENGINEIP" setting on every access and passed through Ew("/") before
        /// engine paths such as "api/services/Engine/Run/ReStart" are appended.
        /// </summary>
        private string EngineApiUrl
        {
            get { return SettingManager.GetSettingValue("WEENGINEIP").Ew("/"); }
        }

        /// <summary>
        /// Read from the "WEDATACENTERIP" setting on every access, in the same way as EngineApiUrl.
        /// </summary>
        private string DataCenterUrl
        {
            get { return SettingManager.GetSettingValue("WEDATACENTERIP").Ew("/"); }
        }

        protected IRepository<CampInfo, string> CampRepository { get; }

        protected IRepository<User, long> UserRepository { get; }

        protected IRepository<CampPlayUserInfo> PuRepository { get; }

        protected IRepository<CampPlayLogInfo> PlRepository { get; }

        protected IRepository<CampPlayScoreInfo> PsRepository { get; }

        #region 数据基本操作

        /// <summary>
        ///     获得下拉列表格式字段
        /// </summary>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<List<SelectListItem>> GetSelectList()
        {
            // Loads every play without filtering.
            var entities = await Repository.GetAllListAsync();
            // The placeholder with an empty value is always first and selected, so three plays
            // produce four items.
            var list = new List<SelectListItem>
            {
                new SelectListItem() { Text = "请选择...", Value = "",Selected = true}
            };
            foreach (var entity in entities)
            {
                list.Add(new SelectListItem() { Value = entity.Id, Text = entity.Name });
            }
            return list;
        }

        /// <summary>
        ///     获得下拉列表格式字符串
        /// </summary>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<string> GetSelectStr()
        {
            var entities = await Repository.GetAllListAsync();
            // Each Id and Name is HTML-encoded before being placed into the option markup, so
            // quotes or angle brackets in a name cannot end the attribute or the tag.
            var str = "<option value=\"\" selected>请选择...</option>";
            foreach (var entity in entities)
            {
                str += "<option value=\"" + System.Net.WebUtility.HtmlEncode(entity.Id) + "\">" + System.Net.WebUtility.HtmlEncode(entity.Name) + "</option>";
            }
            return str;
        }

        /// <summary>
        ///     新增
        /// </summary>
        /// <param name="input"></param>
        public override async Task Create(CampPlayCreateDto input)
        {
            // Id, PlayState and InvitationCode are overwritten whatever the caller sent, so every
            // new play starts in Ready with a freshly generated code.
            input.Id = await AppGuidManager.GetNextRecordIdAsync(DataLibType.LocalData);
            input.PlayState = (int)PlayStateType.Ready;
            input.InvitationCode = await GenerateCode(0);
            await CreateEntity(input);
        }

        /// <summary>
        /// 创建演练
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<string> CreatePlay(CampPlayCreateDto input)
        {
            input.Id = await AppGuidManager.GetNextRecordIdAsync(DataLibType.LocalData);
            input.PlayState = (int)PlayStateType.Ready;
            input.InvitationCode = await GenerateCode(0);
            // In the PlayModel.单机演练 mode, the play is forced to be non-public regardless of the
            // input.
            if (input.PlayModel == (int)PlayModel.单机演练)
            {
                input.IsPublic = false;
            }
            // CreateEntity returns the saved dto. Its CampNo and Id link the creator's participant
            // row, which is inserted in Play state with type Creator and role "房主".
            var playDto = await CreateEntity(input);
            await PuRepository.InsertAsync(new CampPlayUserInfo()
            {
                CampNo = playDto.CampNo,
                PlayUserId = AbpSession.UserId.GetValueOrDefault(),
                PlayNo = playDto.Id,
                PlayerState = (int)PlayUserStateType.Play,
                PlayerType = (int)PlayUserType.Creator,
                Role = "房主"
            });
            // Flushes the participant insert within the current unit of work before the invitation
            // code is returned. GetPlayNoByCode and GetPlayByCode can later resolve the play from
            // that code.
            await UnitOfWorkManager.Current.SaveChangesAsync();
            return playDto.InvitationCode;
        }

        /// <summary>
        ///     更新信息
        /// </summary>
        /// <param name="input"></param>
        public override async Task Update(CampPlayUpdateDto input)
        {
            await UpdateEntity(input);
        }

        /// <summary>
        ///     删除信息
        /// </summary>
        /// <param name="input"></param>
        public override async Task Delete(EntityDto<string> input)
        {
            await DeleteEntity(input);
        }

        /// <summary>
        ///     获得信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<CampPlayDto> GetDto(EntityDto<string> input)
        {
            var entity = await GetEntity(input);
            return MapToEntityDto(entity);
        }

        /// <summary>
        ///     获得信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<CampPlayDto> GetDtoById(string id)
        {
            var entity = await GetEntityById(id);
            return MapToEntityDto(entity);
        }

        /// <summary>
        ///     获得信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<CampPlayDto> GetDtoByNo(string no)
        {
            var entity = await GetEntityByNo(no);
            return MapToEntityDto(entity);
        }

        /// <summary>
        ///     根据自动数字键查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<CampPlayInfo> GetEntity(EntityDto<string> input)
        {
            return await GetEntityById(input.Id);
        }

        /// <summary>
        ///     根据字符键查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<CampPlayInfo> GetEntityById(string id)
        {
            return await Repository.FirstOrDefaultAsync(m => m.Id == id);
        }

        /// <summary>
        ///     根据No标识查询
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<CampPlayInfo> GetEntityByNo(string no)
        {
            // Lookup by No requires a configured KeyFiledName. Without one, ThrowError is called
            // before the base lookup runs.
            if (KeyFiledName.IsEmpty()) ThrowError("NoKeyFieldName");
            return await base.GetEntityByNo(no);
        }

        #endregion

        #region 过程操作

        /// <summary>
        /// 查询该演练是否是当前演练
        /// </summary>
        /// <param name="playNo"></param>
        /// <returns></returns>
        public async Task<bool> CheckIsRun(string playNo)
        {
            // If the user has no running play, GetRunPlay yields null, so any non-null playNo
            // compares false.
            return playNo == await GetRunPlay();
        }

        /// <summary>
        /// 获取当前账户运行中的演练
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetRunPlay()
        {
            // A participant row counts as running unless its state is End or OverTime.
            // FirstOrDefault returns one matching row, and the null-conditional turns no match
            // into a null play number.
            return (await PuRepository.FirstOrDefaultAsync(m => m.PlayerState != (int)PlayUserStateType.End &&
                                                                m.PlayerState != (int)PlayUserStateType.OverTime &&
                                                                m.PlayUserId == AbpSession.UserId))?.PlayNo;
        }

        /// <summary>
        /// 获取当前人的演练参训人信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public async Task<CampPlayUserDto> GetPlayUser(string no)
        {
            var playUser = await PuRepository.FirstOrDefaultAsync(m => m.PlayNo == no && m.PlayUserId == AbpSession.UserId);
            return MapPlayUser(playUser);
        }

        /// <summary>
        /// 查询演练参训人信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public async Task<List<CampPlayUserDto>> GetPlayUsers(string no)
        {
            // Rows are sorted by the numeric PlayerType value.
            var playUsers = await PuRepository.GetAll().Where(m => m.PlayNo == no)
                .OrderBy(m => m.PlayerType).ToListAsync();
            return playUsers.Select(MapPlayUser).ToList();
        }

        /// <summary>
        /// 根据人员ID，查找人员姓名，直接从用户资料获取，用于提升访问速度
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private User QueryUserInfo(long id)
        {
            // Users are cached in "UserInfoCache" under the id as a string, e.g. "42". Only on a
            // cache miss is the repository queried, synchronously.
            return CacheManager.GetCache("UserInfoCache").Get($"{id}", () =>
            {
                return UserRepository.FirstOrDefault(m => m.Id == id);
            });
        }

        /// <summary>
        /// 查找演练的编号
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<string> GetPlayNoByCode(string code)
        {
            // Resolves an invitation code to the play Id, or null when no play carries that code.
            var result = await Repository.FirstOrDefaultAsync(m => m.InvitationCode == code);
            return result?.Id;
        }

        public async Task<CampPlayDto> GetPlayByCode(string code)
        {
            var result = await Repository.FirstOrDefaultAsync(m => m.InvitationCode == code);
            return MapToEntityDto(result);
        }

        /// <summary>
        /// 加入演练
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task Join(EntityDto<string> input)
        {
            // The play must exist before any participant data is touched.
            var play = await GetEntity(input);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }
            // This uses the same unfinished-state test as GetRunPlay: any row of the current user
            // not in End or OverTime blocks the join.
            var unfinishedPlayUser =
                await PuRepository.FirstOrDefaultAsync(m => m.PlayerState != (int)PlayUserStateType.End &&
                                                            m.PlayerState != (int)PlayUserStateType.OverTime &&
                                                            m.PlayUserId == AbpSession.UserId);
            if (unfinishedPlayUser != null)
            {
                CheckErrors(
                    "您还有未退出的演练，不能加入新演练！");
            }

            // A joiner enters as a Member in Play state with no role. The row's PlayNo and CampNo
            // come from the loaded play.
            var playUser = new CampPlayUserInfo()
            {
                CampNo = play.CampNo,
                PlayUserId = AbpSession.UserId.GetValueOrDefault(),
                PlayNo = play.Id,
                PlayerState = (int)PlayUserStateType.Play,
                PlayerType = (int)PlayUserType.Member
            };
            await PuRepository.InsertAsync(playUser);
            // Saving before NoteUserChange means the stored row already matches what group members
            // are told.
            await UnitOfWorkManager.Current.SaveChangesAsync();
            NoteUserChange(play.InvitationCode, playUser);
        }

        /// <summary>
        /// 设置为准备状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task Ready(PlayRoleDto input)
        {
            // PlayRoleDto is passed where an EntityDto<string> is expected, so its Id selects the
            // play and its Role is stored on the participant.
            var play = await GetEntity(input);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }
            // The participant is found by both play Id and current user, so a user can only change
            // their own row.
            var playUser =
                await PuRepository.FirstOrDefaultAsync(m => m.PlayNo == play.Id && m.PlayUserId == AbpSession.UserId);
            if (playUser == null)
            {
                CheckErrors("您还未加入到演练！");
                return;
            }
            playUser.PlayerState = (int)PlayUserStateType.Ready;
            playUser.Role = input.Role;
            await PuRepository.UpdateAsync(playUser);
            await UnitOfWorkManager.Current.SaveChangesAsync();
            NoteUserChange(play.InvitationCode, playUser);
        }

        /// <summary>
        /// Reverses Ready: the participant returns to Play state and the role is cleared to an
        /// empty string. It then broadcasts just as Ready does.
        /// </summary>
        public async Task CancelReady(EntityDto<string> input)
        {
            var play = await GetEntity(input);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }
            var playUser =
                await PuRepository.FirstOrDefaultAsync(m => m.PlayNo == play.Id && m.PlayUserId == AbpSession.UserId);
            if (playUser == null)
            {
                CheckErrors("您还未加入到演练！");
                return;
            }
            playUser.PlayerState = (int)PlayUserStateType.Play;
            playUser.Role = "";
            await PuRepository.UpdateAsync(playUser);
            await UnitOfWorkManager.Current.SaveChangesAsync();
            NoteUserChange(play.InvitationCode, playUser);
        }

        private void NoteUserChange(string code, CampPlayUserInfo playUser)
        {
            // Invokes the dynamic client method GetUserChange on every connection in the group
            // named by the invitation code. The payload is the mapped participant dto serialized
            // in camelCase.
            IwbHubContext.Clients.Group(code).GetUserChange(MapPlayUser(playUser).Obj2StringCamelCase());
        }

        #endregion

        #region 策划反馈相关

        /// <summary>
        /// 开始反馈
        /// </summary>
        /// <returns></returns>
        [AbpAllowAnonymous]
        public bool StartFeedback(string no)
        {
            // Open to anonymous callers. Returns whatever StartPushScene reports for the given
            // play number.
            return WeOnlineAppMsgClientManager.StartPushScene(no);
        }

        #endregion

        #region 运行控制

        [AuditLog("重新启动")]
        public async Task<bool> ReStart(EntityDto<string> input)
        {
            // The play comes from the CacheMangerEx helper, not straight from the repository, so
            // run-control calls go through the same loading path.
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, input.Id, Repository);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return false;
            }

            // Restarting applies only to plays in Run state.
            if (play.PlayState != (int)PlayStateType.Run)
            {
                CheckErrors("演练未运行，不能重启！");
            }

            // The restart package combines the camp's PackageNo with the play's stored
            // RunningInfo. It asks the engine to advance rounds automatically, targeting
            // IwbConsts.ClientName.
            var campInfo = play.CampInfo;
            var dto = new ReStartPackageDto()
            {
                PackageId = campInfo.PackageNo,
                RunningInfo = play.RunningInfo,
                AutoNextRound = true,
                TargetClientId = IwbConsts.ClientName
            };
            // Failure is detected by searching the raw response text for "\"success\":false", not
            // by parsing JSON. Any other text, including an empty string, counts as success. A
            // failure logs "启动失败" and returns false.
            var str = HttpHelper.RequestPost(EngineApiUrl + "api/services/Engine/Run/ReStart", dto.Obj2String());
            if (str.Contains("\"success\":false"))
            {
                await WriteLog(play, "开始演练", "启动失败");
                CheckErrors("演练启动失败！");
                return false;
            }
            await WriteLog(play, "开始演练");
            return true;
        }

        [AuditLog("下一轮次")]
        public async Task NextRound(EntityDto<string> input)
        {
            // Same loading and Run-state check as ReStart, before delegating to NextPlayRound.
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, input.Id, Repository);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }

            if (play.PlayState != (int)PlayStateType.Run)
            {
                CheckErrors("演练未运行或结束！");
            }

            await NextPlayRound(input, play);
        }

        /// <summary>
        /// 运行下一轮
        /// </summary>
        /// <param name="input"></param>
        /// <param name="play"></param>
        /// <returns></returns>
        private async Task NextPlayRound(EntityDto<string> input, CampPlayInfo play)
        {
            // Example with both engine calls failing. The first failure logs and, since HasReStart
            // is false, calls ReStart. If ReStart returns true, HasReStart is set and
            // NextPlayRound recurses. The second failure finds HasReStart true and goes to
            // CheckErrors, so there is at most one restart per chain. If ReStart returns false,
            // CheckErrors is reached directly.
            var str = HttpHelper.RequestPost(EngineApiUrl + "api/services/Engine/Run/NextRound?groupNo=" + play.Id, "");
            if (str.Contains("\"success\":false"))
            {
                await WriteLog(play, "下一轮次", "下一轮次失败");
                //执行失败，或执行相同，则运行重启程序
                if (!HasReStart)
                {
                    if (await ReStart(input))
                    {
                        HasReStart = true;
                        await NextPlayRound(input, play);
                        return;
                    }
                }
                CheckErrors("培训营操作失败！");
                return;
            }
            // A success clears the flag, so a later failure may restart again.
            HasReStart = false;
            await WriteLog(play, "下一轮次");
            // Tells clients in the play's invitation-code group to call getDisabledLog, passing
            // the play Id as PlayNo.
            IwbHubContext.Clients.Group(play.InvitationCode).getDisabledLog(new { PlayNo = play.Id }.Obj2String());
        }

        [AuditLog("下一情景流节点")]
        public async Task NextFlowNode(EntityDto<string> input)
        {
            // Same loading and Run-state check as NextRound.
            var play = await CacheMangerEx.GetPlayInfoAsync(CacheManager, input.Id, Repository);
            if (play == null)
            {
                CheckErrors("未查询到演练！");
                return;
            }

            if (play.PlayState != (int)PlayStateType.Run)
            {
                CheckErrors("演练未运行或结束！");
            }

            await NextPlayFlowNode(input, play);
        }

        /// <summary>
        /// 下一情景流事件节点
        /// </summary>
        /// <param name="input"></param>
        /// <param name="play"></param>
        /// <returns></returns>
        private async Task NextPlayFlowNode(EntityDto<string> input, CampPlayInfo play)
        {
            // Same single restart-and-retry pattern as NextPlayRound, against the
            // NextGroupFlowNodes endpoint.
            var str = HttpHelper.RequestPost(EngineApiUrl + "api/services/Engine/Run/NextGroupFlowNodes?groupNo=" + play.Id, "");
            if (str.Contains("\"success\":false"))
            {
                await WriteLog(play, "下一节点", "下一情景流节点失败");
                //执行失败，或执行相同，则运行重启程序
                if (!HasReStart)
                {
                    if (await ReStart(input))
                    {
                        HasReStart = true;
                        await NextPlayFlowNode(input, play);
                        return;
                    }
                }
                CheckErrors("培训营操作失败！");
            }
            else
            {
                HasReStart = false;
                await WriteLog(play, "下一节点");
                // Unlike NextPlayRound, a successful flow-node step also awaits ChangeLogState for
                // the play before clients are notified.
                await ChangeLogState(play);
                IwbHubContext.Clients.Group(play.InvitationCode).getDisabledLog(new { PlayNo = play.Id }.Obj2String());
            }
        }

        #endregion
    }
}
