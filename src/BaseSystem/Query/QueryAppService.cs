/*
 * Serves read-only lookups for a training-camp and play front end: dropdown lists and HTML option
 * strings for course categories, users, camps and camp states, paged user queries, camp and play
 * detail projections, play logs, scores and per-scene information. Most methods project repository
 * queries straight into DTOs. Scene data is assembled differently. A script package is fetched
 * through CacheMangerEx from the data-center address and combined with the play's running state.
 * Results are kept in the named cache "SceneInfoCache" under keys built from the play number and
 * the scene path. GetPlayScenes, GetPlaySceneInfo_Last and GetPlaySceneInfo share those keys, so a
 * scene that has ended is pinned under a separate "-end" key while unfinished scenes are rebuilt
 * on request.
 */
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.AutoMapper;
using Abp.Configuration;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using Abp.Web.Models;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using IwbZero.AppServiceBase;
using IwbZero.Authorization.Base.Users;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using WeEngine.CommonDto.WeInfo;
using WeEngine.ModelInfo;
using WeEngine.Packages;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.Basic;
using WeOnlineApp.BaseSystem.Query.Dto;
using WeOnlineApp.BaseSystem.Users.Dto;
using WeOnlineApp.Configuration;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.TrainingCamp;
using WeOnlineApp.TrainingCamp.Dto;
using WeOnlineApp.TrainingCampPlay.Dto;
using IwbZero.ToolCommon.LogHelpers;
using IwbZero.ToolCommon.StringModel;
using System.Threading;
using Abp.Auditing;

namespace WeOnlineApp.BaseSystem.Query
{
    /// <summary>
    /// These class-level attributes cover every method: callers need no authorization and no audit
    /// entries are written, so the per-method DisableAuditing marks repeat what the class already
    /// sets.
    /// </summary>
    [AllowAnonymous]
    [DisableAuditing]
    public class QueryAppService : IwbAppServiceBase, IQueryAppService
    {
        #region Constructors
        /// <summary>
        /// Stores each injected dependency in a property that has no setter, so these assignments
        /// are the only way those properties get their values.
        /// </summary>
        public QueryAppService(
            IRepository<User, long> userRepository,
            IRepository<CampInfo, string> campRepository,
            IRepository<CampPlayInfo, string> playRepository,
            ICacheManager cacheManager,
            IRepository<CampPlayScoreInfo> psRepository,
            IRepository<CampPlayLogInfo> plRepository,
            IRepository<CampSceneMapInfo> sceneMapRepository,
            IRepository<SysAttachFile> attachRepository,
            IRepository<SubjectCategoryInfo, string> scRepository) : base(null)
        {
            this.UserRepository = userRepository;
            this.CampRepository = campRepository;
            this.PlayRepository = playRepository;
            this.PsRepository = psRepository;
            this.PlRepository = plRepository;
            this.SceneMapRepository = sceneMapRepository;
            this.AttachRepository = attachRepository;
            // CacheManager is not declared in this class, so it comes from the base type; it backs
            // every named cache used below.
            this.CacheManager = cacheManager;
            this.ScRepository = scRepository;
        }
        #endregion

        #region Properties

        #region [DataCenterUrl 数据中心Url]

        /// <summary>
        /// Read from the WEDATACENTERIP setting on every access, so a changed setting applies to
        /// the next call; each package and scene lookup passes this value to CacheMangerEx as the
        /// data-center address.
        /// </summary>
        private string DataCenterUrl
        {
            get { return SettingManager.GetSettingValue("WEDATACENTERIP").Ew("/"); }
        }

        #endregion

        #region [UserRepository 用户存储器]

        protected IRepository<User, long> UserRepository { get; }
        #endregion

        #region [ScRepository 课程类别存储器]

        /// <summary>
        /// Course categories form a tree through ParentNo, and a row with a null ParentNo is
        /// treated as the root by the category methods.
        /// </summary>
        protected IRepository<SubjectCategoryInfo, string> ScRepository { get; }

        #endregion

        #region [CampRepository 训练营存储器]

        /// <summary>
        /// 训练营存储器
        /// </summary>
        protected IRepository<CampInfo, string> CampRepository { get; }
        #endregion 

        #region [PlayRepository 演练存储器]

        /// <summary>
        /// 演练存储器
        /// </summary>
        protected IRepository<CampPlayInfo, string> PlayRepository { get; }

        #endregion 

        #region [PsRepository 分数存储器]

        /// <summary>
        /// 分数存储器
        /// </summary>
        protected IRepository<CampPlayScoreInfo> PsRepository { get; }
         
        #endregion

        #region [PlRepository 日志存储器]

        /// <summary>
        /// Play log rows, filtered by play number and log type in GetCurrentSceneLog, GetPlayLogs
        /// and GetPlayChats.
        /// </summary>
        protected IRepository<CampPlayLogInfo> PlRepository { get; }
         
        #endregion

        #region [SceneMapRepository 场景映射存储器]

        /// <summary>
        /// Only handed on to CacheMangerEx.GetSceneAttaches when a scene's attachments are
        /// gathered, together with AttachRepository.
        /// </summary>
        protected IRepository<CampSceneMapInfo> SceneMapRepository { get; }
         
        #endregion

        #region [AttachRepository 附件存储器]

        protected IRepository<SysAttachFile> AttachRepository { get; }

        #endregion

        #endregion

        #region GetCategorySelectList 获取课程分类

        /// <summary>
        /// Builds a dropdown of every category except the root, because rows with a null ParentNo
        /// are filtered out in the query. A selected placeholder with an empty value comes first,
        /// so submitting without a choice posts an empty string.
        /// </summary>
        [DisableAuditing]
        public async Task<List<SelectListItem>> GetCategorySelectList()
        {
            var categories = await ScRepository.GetAllListAsync(a => a.ParentNo != null);
            var list = new List<SelectListItem>
            {
                new SelectListItem { Text =  "请选择课程类别...", Value=  "", Selected = true }
            };
            foreach (var category in categories)
            {
                list.Add(new SelectListItem { Value = category.Id, Text = category.CategoryName });
            }

            return list;
        }
        #endregion

        #region GetCategorySelectStr 获取课程下拉SELECT

        /// <summary>
        /// 获取课程下拉SELECT
        /// </summary>
        [DisableAuditing]
        public async Task<string> GetCategorySelectStr()
        {
            // Loads the whole table, root included, because the root row is turned into the
            // placeholder option below.
            var categories = await ScRepository.GetAllListAsync();
            var retStr = "";
            // The first row without a parent is taken as the root; when there is none,
            // rootCategoryNo becomes an empty string.
            var rootCategoryNo = categories.FirstOrDefault(a => a.ParentNo == null)?.Id ?? "";
            foreach (var category in categories)
            {
                var text = category.CategoryName;
                var parent = category.ParentNo;
                var value = category.Id;
                // The root is rendered as the placeholder, with parent "0", an empty value and a
                // prompt text instead of its own name.
                if (category.ParentNo == null)
                {
                    parent = "0";
                    value = "";
                    text = "请选择课程类别";
                }
                else
                {
                    // Direct children of the root get an empty parent attribute, while deeper rows
                    // keep their parent id. For example, root R with child A and grandchild B
                    // gives parent "" for A and parent "A" for B.
                    if (category.ParentNo == rootCategoryNo)
                    {
                        parent = "";
                    }
                }
                // Parent, value and text are all HTML-encoded, so quotes or angle brackets in
                // names cannot break the markup. Options appear in the order the repository
                // returned the rows, not in tree order.
                retStr += "<option parent=\"" + WebUtility.HtmlEncode(parent) + "\" value=\"" + WebUtility.HtmlEncode(value) + "\">" + WebUtility.HtmlEncode(text) + "</option>";
            }
            return retStr;
        }
        #endregion

        #region GetUserSelectList 获取用户选择列表

        /// <summary>
        /// 获取用户选择列表
        /// </summary>
        [DisableAuditing]
        public async Task<List<SelectListItem>> GetUserSelectList()
        {
            // Lists every user whatever its IsActive flag, unlike QueryUsers, which keeps active
            // users only.
            var users = await UserRepository.GetAllListAsync();
            var list = new List<SelectListItem>
            {
                new SelectListItem { Text =  "请选择用户...", Value=  "", Selected = true }
            };
            foreach (var user in users)
            {
                list.Add(new SelectListItem { Value = user.Id.ToString(), Text = user.Name });
            }

            return list;
        }
        #endregion

        #region GetUserSelectStr 获取用户下拉SELECT

        /// <summary>
        /// 获取用户下拉SELECT
        /// </summary>
        [DisableAuditing]
        public async Task<string> GetUserSelectStr()
        {
            var users = await UserRepository.GetAllListAsync();
            var retStr = "<option  value=\"\" selected >请选择用户...</option>";
            foreach (var user in users)
            {
                // Only the name needs encoding, because the id is numeric.
                retStr += $"<option  value=\"{user.Id}\"  >{WebUtility.HtmlEncode(user.Name)}</option>";
            }
            return retStr;
        }
        #endregion
        #region GetCampStateSelectList 获取培训营状态

        /// <summary>
        /// 获取培训营状态
        /// </summary>
        public async Task<List<SelectListItem>> GetCampStateSelectList()
        {
            // Delegates to StatesManager with the Camp/State code pair; the list has no
            // placeholder, unlike the string versions below.
            return await StatesManager.GetSelectListAsync("Camp", "State");
        }

        /// <summary>
        /// 获取培训营状态
        /// </summary>
        [Microsoft.AspNetCore.Mvc.NonAction]
        public async Task<string> GetCampStateSelectStr()
        {
            // Without a filter this gives the same markup as calling the params overload with no
            // arguments, since an empty array matches every state there.
            var str = await StatesManager.GetSelectListStrAsync("Camp", "State");
            str = "<option  value=\"\" selected >请选择培训营状态.</option>" + str;
            return str;
        }
        /// <summary>
        /// 获取培训营状态
        /// </summary>
        /// <param name="states"></param>
        public async Task<string> GetCampStateSelectStr(params string[] states)
        {
            // An empty states array turns the filter off; otherwise only states whose CodeValue is
            // listed remain, so passing "1" and "2" keeps at most two options.
            var str = await StatesManager.GetSelectListStrAsync("Camp", "State", a => states.Length == 0 || states.Contains(a.CodeValue));
            str = "<option  value=\"\" selected >请选择培训营状态.</option>" + str;
            return str;
        }

        #endregion

        #region GetCanUseCampSelectStr 获取可操作培训营

        /// <summary>
        /// 获取可操作培训营
        /// </summary>
        public async Task<string> GetCanUseCampSelectStr()
        {
            // Only camps whose CampState is 2 are offered; QueryCampBySc and QueryCanUseCamp use
            // the same value.
            var camps = await CampRepository.GetAllListAsync(a=>a.CampState == 2);
            var retStr = "<option  value=\"\" selected >请选择演练培训营...</option>";
            foreach (var camp in camps)
            {
                retStr += "<option  value=\"" + WebUtility.HtmlEncode(camp.Id) + "\"  >" + WebUtility.HtmlEncode(camp.Name) + "</option>";
            }
            return retStr;
        }
        #endregion

        #region GetCampSelectStr 获取培训营

        /// <summary>
        /// 获取培训营
        /// </summary>
        /// <param name="states"></param>
        public async Task<string> GetCampSelectStr(params int[] states)
        {
            // The query provider turns Contains on the array into an IN condition; when no states
            // are passed nothing matches, and only the placeholder is returned.
            var camps = await CampRepository.GetAllListAsync(a => states.Contains(a.CampState));
            var retStr = "<option  value=\"\" selected >请选择演练培训营...</option>";
            foreach (var camp in camps)
            {
                retStr += "<option  value=\"" + WebUtility.HtmlEncode(camp.Id) + "\"  >" + WebUtility.HtmlEncode(camp.Name) + "</option>";
            }
            return retStr;
        }
        #endregion

        #region QueryUsers 查询用户列表

        /// <summary>
        /// 主页面查询用户列表
        /// </summary>
        /// <param name="input"></param>
        [DisableAuditing]
        public async Task<PagedResultDto<UserDto>> QueryUsers(IwbPagedRequestDto input)
        {
            // Only active users are counted and paged.
            var query = UserRepository.GetAll().Where(a => a.IsActive);
            // ApplyFilter comes from the base type; it runs before counting so that the total
            // reflects the filtered set.
            query = ApplyFilter(query, input);
            // The count runs before paging, so it covers every matching row and not just the
            // current page.
            var totalCount = await query.CountAsync();

            // Entity Framework needs an ordering before Skip, and ordering by Id also keeps pages
            // repeatable between calls.
            query = query.OrderBy(a => a.Id);
            // For example, SkipCount 20 with MaxResultCount 10 returns the 21st to 30th users in
            // Id order.
            query = query.Skip(input.SkipCount).Take(input.MaxResultCount);

            var entityList = await query.ToListAsync();
            return new PagedResultDto<UserDto>(
                totalCount,
                ObjectMapper.Map<List<UserDto>>(entityList));
        }
        #endregion

        #region QueryUserInfo 查询用户信息

        /// <summary>
        /// 查询用户信息
        /// </summary>
        /// <param name="id"></param>
        [DisableAuditing]
        private User QueryUserInfo(long id)
        {
            // Users are cached in UserInfoCache, keyed by the id as a string; the repository is
            // read only when the key is missing, and an unknown id makes the loader return null.
            return CacheManager.GetCache("UserInfoCache").Get($"{id}", () => UserRepository.FirstOrDefault(a => a.Id == id));
        }
        #endregion

        #region MapLogDto 绑定日志用户信息

        /// <summary>
        /// Copies the display name and image path of the log's user onto the entry, and returns the
        /// entry unchanged when no such user exists. The three log queries apply it to each row in
        /// memory, after the database query has run, so each distinct user costs at most one cache
        /// miss.
        /// </summary>
        public PlayRoleLogDto MapLogDto(PlayRoleLogDto input)
        {
            var userInfo = QueryUserInfo(input.UserId);
            if (userInfo != null)
            {
                input.Name = userInfo.Name;
                input.ImagePath = userInfo.ImagePath;
            }

            return input;
        }

        #endregion

        #region QueryCampBySc 根据课程类别查询培训营

        /// <summary>
        /// 根据课程类别查询培训营
        /// </summary>
        /// <param name="no"></param>
        [DisableAuditing]
        public async Task<List<PlayDto>> QueryCampBySc(string no)
        {
            // Dates are compared with today at midnight, so a camp whose EndDate falls on today
            // still qualifies.
            var currDate = DateTime.Now;
            var nowDate = currDate.Date;
            // An empty or null number disables the category filter; otherwise CategoryPath must
            // contain the number as a substring. Only camps in state 2 whose date range covers
            // today are kept.
            var query = from p in CampRepository.GetAllIncluding(a => a.Subject)
                            .Where(a => (string.IsNullOrEmpty(no) || a.Subject.CategoryPath.Contains(no)))
                            .Where(a => a.CampState == 2 && a.StartDate <= nowDate && a.EndDate >= nowDate)
                        select new PlayDto
                        {
                            Id = p.Id,
                            CampName = p.Name,
                            PackageName = p.PackageName,
                            MaxTrainingMinute = p.MaxTrainingMinute,
                            SubjectPoint = p.SubjectPoint,
                            
                            EndDate = p.EndDate
                        };

            return await query.ToListAsync();
        }
        #endregion

        #region QueryCanUseCamp 查询可使用的培训营

        /// <summary>
        /// 查询可使用的培训营
        /// </summary>
        [DisableAuditing]
        public async Task<List<PlayDto>> QueryCanUseCamp()
        {
            var currDate = DateTime.Now;
            var nowDate = currDate.Date;
            // Substituted only when a camp has no EndDate, in which case the DTO shows the current
            // time plus ten days.
            var defaultEnd = currDate.AddDays(10);
            var query = from p in CampRepository.GetAll().Where(a => a.CampState == 2 && a.StartDate <= nowDate && a.EndDate >= nowDate)
                        select new PlayDto
                        {
                            Id = p.Id,
                            CampName = p.Name,
                            PackageName = p.PackageName,
                            MaxTrainingMinute = p.MaxTrainingMinute,
                            SubjectPoint = p.SubjectPoint  ,
                            EndDate = p.EndDate ?? defaultEnd
                        };

            return await query.ToListAsync();
        }
        #endregion

        #region QueryCanJoinCamp 查询可参加的培训营

        /// <summary>
        /// 查询可参加的培训营
        /// </summary>
        [DisableAuditing]
        public async Task<List<PlayDto>> QueryCanJoinCamp()
        {
            // Plays with PlayModel 2 in the Ready state are listed, and the camp columns are read
            // through the CampInfo navigation.
            var query = from p in PlayRepository.GetAllIncluding(a => a.CampInfo)
                        .Where(a => a.PlayModel == 2 && a.PlayState == (int)PlayStateType.Ready)
                        select new PlayDto
                        {
                            Id = p.Id,
                            Name = p.Name,
                            CampName = p.CampInfo.Name,
                            PackageName = p.CampInfo.PackageName,
                            MaxTrainingMinute = p.CampInfo.MaxTrainingMinute,
                            IsPublic = p.IsPublic
                        };

            return await query.ToListAsync();
        }

        #endregion

        #region QueryPlay 查询演练

        /// <summary>
        /// 查询演练
        /// </summary>
        /// <param name="no"></param>
        [DisableAuditing]
        public async Task<CampPlayDto> QueryPlay(string no)
        {
            var query = from p in PlayRepository.GetAll()
                        select new CampPlayDto
                        {
                            Id = p.Id,
                            Name = p.Name,
                            CampNo = p.CampNo,
                            PlayRoleNames = p.PlayRoleNames,
                            IsPublic = p.IsPublic,
                            InvitationCode = p.InvitationCode,
                            PlayModel = p.PlayModel,
                            PlayState = p.PlayState,
                            RoundIndex = p.RoundIndex,
                            StartDate = p.StartDate,
                            EndDate = p.EndDate
                        };
            // The Id filter is applied to the projection, and the provider maps it back to the
            // play key; an unknown number gives null.
            return await query.FirstOrDefaultAsync(a => a.Id == no);
        }
        #endregion

        #region QueryCampWithStudy 查询学习包用培训营

        /// <summary>
        /// 查询学习包用培训营
        /// </summary>
        /// <param name="no"></param>
        [DisableAuditing]
        public async Task<CampDto> QueryCampWithStudy(string no)
        {
            // Unlike QueryCamp, this projection carries StudyContent and leaves out PackageNo.
            var query = from p in CampRepository.GetAll()
                        select new CampDto
                        {
                            Id = p.Id,
                            Name = p.Name,
                            PackageName = p.PackageName,
                            MaxTrainingMinute = p.MaxTrainingMinute,
                            AssessRoleNames = p.AssessRoleNames,
                            Description = p.Description,
                            Purposes = p.Purposes,
                            Organizer = p.Organizer,
                            ContactInfo = p.ContactInfo,
                            StartDate = p.StartDate,
                            EndDate = p.EndDate,
                            SubjectPoint = p.SubjectPoint,
                            StudyContent = p.StudyContent
                        };
            return await query.FirstOrDefaultAsync(a => a.Id == no);
        }

        #endregion

        #region LoadPackagePre 预加载脚本信息

        /// <summary>
        /// 1、在循环开始前加载
        /// 2、在循环结束后加载（持续加载）
        /// </summary>
        /// <param name="type"></param>
        [DisableAuditing]
        public async Task LoadPackagePre(int type)
        {
            // Any non-zero type sets the shared static HasLoadPackageCache flag before loading. A
            // type of 0 loads without touching the flag, and nothing in this method clears it.
            if (type != 0)
                CacheMangerEx.HasLoadPackageCache = true;
            await CacheMangerEx.LoadPackageInfos(CacheManager, DataCenterUrl);
        }

        #endregion

        #region LoadCampPre 预加载演练信息

        /// <summary>
        /// 1、在进入演练开始前加载
        /// 2、在离开退出演练后加载（持续加载）
        /// </summary>
        [DisableAuditing]
        public async Task LoadCampPre(string no, int type)
        {
            // Only the id and package number are projected, because loading needs nothing else.
            var query = from p in CampRepository.GetAll()
                        select new CampDto
                        {
                            Id = p.Id,
                            PackageNo = p.PackageNo
                        };
            var camp = await query.FirstOrDefaultAsync(a => a.Id == no);
            // An unknown camp ends the call quietly, without loading anything.
            if (camp == null)
            {
                return;
            }
            // 加载脚本明细
            await Task.Run(() =>
            {
                // The package-detail lookup is synchronous, so it runs on a thread-pool thread and
                // is awaited before the tree step starts.
                CacheMangerEx.GetPackageDetail(CacheManager, camp.PackageNo, DataCenterUrl);
            });

            // 加载脚本树状信息
            if (type != 0)
            {
                // The package node tree is loaded only when type is non-zero, and always after the
                // detail load has completed.
                await Task.Run(() =>
                {
                    CacheMangerEx.GetPackageDataNode(CacheManager, camp.PackageNo, DataCenterUrl);
                });
            }
        }

        #endregion

        #region QueryCamp 查询培训营

        /// <summary>
        /// 查询培训营
        /// </summary>
        /// <param name="no"></param>
        [DisableAuditing]
        public async Task<CampDto> QueryCamp(string no)
        {
            // Includes PackageNo, which QueryCampWithStudy does not project.
            var query = from p in CampRepository.GetAll()
                        select new CampDto
                        {
                            Id = p.Id,
                            Name = p.Name,
                            PackageNo = p.PackageNo,
                            PackageName = p.PackageName,
                            MaxTrainingMinute = p.MaxTrainingMinute,
                            AssessRoleNames = p.AssessRoleNames,
                            Description = p.Description,
                            Purposes = p.Purposes,
                            Organizer = p.Organizer,
                            ContactInfo = p.ContactInfo,
                            StartDate = p.StartDate,
                            EndDate = p.EndDate,
                            SubjectPoint = p.SubjectPoint
                        };
            return await query.FirstOrDefaultAsync(a => a.Id == no);
        }

        #endregion

        #region QueryCampByPlay 根据演练查询参与的培训营

        /// <summary>
        /// 根据演练查询参与的培训营
        /// </summary>
        /// <param name="no"></param>
        [DisableAuditing]
        public async Task<CampDto> QueryCampByPlay(string no)
        {
            // Camp fields come from the play's CampInfo, but StartDate and EndDate are the play's
            // own dates, not the camp's.
            var query = from p in PlayRepository.GetAllIncluding(a=>a.CampInfo).Where(a=>a.Id == no)
                        select new CampDto
                        {
                            Id = p.CampInfo.Id,
                            Name = p.CampInfo.Name,
                            PackageName = p.CampInfo.PackageName,
                            MaxTrainingMinute = p.CampInfo.MaxTrainingMinute,
                            AssessRoleNames = p.CampInfo.AssessRoleNames,
                            Description = p.CampInfo.Description,
                            Purposes = p.CampInfo.Purposes,
                            Organizer = p.CampInfo.Organizer,
                            ContactInfo = p.CampInfo.ContactInfo,
                            StartDate = p.StartDate,
                            EndDate = p.EndDate
                        };
            return await query.FirstOrDefaultAsync();
        }

        #endregion

        #region GetPlayRunningInfo 
        [DisableAuditing]
        public async Task<PackageDataNode> GetPlayRunningInfo(string no)
        {
            // Returns the play's running node tree through CacheMangerEx, which is given
            // PlayRepository.
            return await CacheMangerEx.GetGroupRunningInfoAsync(CacheManager, no, PlayRepository);
        }
        #endregion

        #region GetSceneLogs 
        [DisableAuditing]
        public async Task<List<PlayRoleLogDto>> GetCurrentSceneLog(string no)
        {
            // The play must exist, because its RoundIndex limits the logs to the current round;
            // for an unknown number, CheckErrors is given a message and null follows.
            var playInfo = await GetPlayDto(no);
            if (playInfo == null)
            {
                CheckErrors("未查询编号为【" + no + "】到培训营！");
                return null;
            }
            // Keeps role-command logs of the current round in draft, submitted or timer-submitted
            // state, newest first by Id.
            var query = from p in PlRepository.GetAll()
                            .Where(a => a.PlayNo == no && a.LogType == (int)CampPlayLogType.RoleCmd && a.RoundIndex == playInfo.RoundIndex && (a.LogState == (int)LogStateType.Draft || a.LogState == (int)LogStateType.Submit || a.LogState == (int)LogStateType.SubmitTimer))
                        orderby p.Id descending
                        select new PlayRoleLogDto
                        {
                            Id = p.Id,
                            Play = no,
                            Role = p.RoleName,
                            Word = p.LogMessage,
                            LogState = p.LogState,
                            UserId = p.UserId,
                            ScenePath = p.ScenePath
                        };
            // Names and images are attached in memory through MapLogDto after the rows have been
            // read.
            return (await query.ToListAsync()).Select(MapLogDto).ToList();
        }
        public async Task<List<PlayRoleLogDto>> GetPlayLogs(string no)
        {
            var playInfo = await GetPlayDto(no);
            if (playInfo == null)
            {
                CheckErrors("未查询编号为【" + no + "】到培训营！");
                return null;
            }
            // Covers every round and every log state, newest first by Id.
            var query = from p in PlRepository.GetAll()
                            .Where(a => a.PlayNo == no && a.LogType == (int)CampPlayLogType.RoleCmd)
                        orderby p.Id descending
                        select new PlayRoleLogDto
                        {
                            Id = p.Id,
                            Play = no,
                            Role = p.RoleName,
                            Word = p.LogMessage,
                            LogState = p.LogState,
                            UserId = p.UserId,
                            ScenePath = p.ScenePath
                        };
            return (await query.ToListAsync()).Select(MapLogDto).ToList();
        }
        public async Task<List<PlayRoleLogDto>> GetPlayChats(string no)
        {
            var playInfo = await GetPlayDto(no);
            if (playInfo == null)
            {
                CheckErrors("未查询编号为【" + no + "】到培训营！");
                return null;
            }
            // Chat entries need both the chat log type and the fixed chat command text. They are
            // ordered oldest first by creation time, unlike the command logs.
            var query = from p in PlRepository.GetAll()
                            .Where(a => a.PlayNo == no && a.LogType == (int)CampPlayLogType.Chat && a.LogCommand == "聊天信息")
                        orderby p.CreationTime
                        select new PlayRoleLogDto
                        {
                            Id = p.Id,
                            Play = no,
                            Role = p.RoleName,
                            Word = p.LogMessage,
                            LogState = p.LogState,
                            UserId = p.UserId,
                            UserName = p.UserName,
                            LogDate = p.CreationTime
                        };
            return (await query.ToListAsync()).Select(MapLogDto).ToList();
        }
        #endregion
        #region GetPlayScenes 
        /// <summary>
        /// Two cache entries per play back this method: "SceneNos-{no}" holds the ordered scene
        /// paths with a change flag, and "SceneInfos-{no}" holds the built scenes. When the paths
        /// are cached, the stored list is reused unless it is flagged or empty. Otherwise the
        /// play's running tree is walked to find started scenes, and both entries are written.
        /// </summary>
        public async Task<List<SceneDto>> GetPlayScenes(string no)
        {
            var playInfo = await GetPlayDto(no);
            if (playInfo == null)
            {
                CheckErrors("未查询编号为【" + no + "】到培训营！");
                return null;
            }
            var list = new List<SceneDto>();

            var cache = CacheManager.GetCache("SceneInfoCache");
            var obj = await cache.GetOrDefaultAsync("SceneNos-" + no);
            var sceneNoDto = obj as ScenePathDto;
            if (sceneNoDto != null)
            {
                obj = await cache.GetOrDefaultAsync("SceneInfos-" + no);
                list = obj as List<SceneDto>;
                // 改变了，或者没有基数重新生成
                if (sceneNoDto.hasChange || list == null || list.Count == 0)
                {
                    // The flag is cleared and saved before the rebuild, so the next call reuses
                    // the new list unless something sets the flag again.
                    sceneNoDto.hasChange = false;
                    await cache.SetAsync("SceneNos-" + no, sceneNoDto);
                    list = new List<SceneDto>();
                    foreach (var sceneNo in sceneNoDto.PathList)
                    {
                        // Each path goes through GetPlaySceneInfo_Last, so ended scenes come from
                        // their pinned entry and others are rebuilt; paths that resolve to null
                        // are dropped.
                        var dto = await GetPlaySceneInfo_Last(no, sceneNo);
                        if (dto != null)
                        {
                            list.Add(dto);
                        }
                    }
                    if (list.Any())
                    {
                        // Scenes are grouped by the first four characters of the path and then
                        // ordered by path length. For example, "0001", "000102" and "0002" stay in
                        // that order. Every path must have at least four characters for Substring
                        // to succeed.
                        list = list.OrderBy(a => a.Path.Substring(0,4)).ThenBy(a => a.Path.Length).ToList();
                    }
                    // The list is stored even when it is empty, and an empty cached list forces
                    // another rebuild on the next call.
                    await cache.SetAsync("SceneInfos-" + no, list);
                }
            }
            else
            {
                // With no cached paths, the running tree is walked from round to block to flow to
                // flow node, following only started nodes, each level in Id order.
                var dataNode = await CacheMangerEx.GetGroupRunningInfoAsync(CacheManager, no, PlayRepository);
                // No running tree means an empty result, and nothing is cached.
                if (dataNode == null) return list;
                // A null Children collection at any level is treated as empty, so missing branches
                // are skipped.
                foreach (var dataRoundNode in dataNode.Children?.Where(a => a.IsStart).OrderBy(a => a.Id) ?? Enumerable.Empty<RoundDataNode>())
                {
                    foreach (var dataBlockNode in dataRoundNode?.Children?.Where(a => a.IsStart).OrderBy(a => a.Id) ?? Enumerable.Empty<BlockDataNode>())
                    {
                        foreach (var dataFlowNode in dataBlockNode.Children?.Where(a => a.IsStart).OrderBy(a => a.Id) ?? Enumerable.Empty<FlowDataNode>())
                        {
                            foreach (var flowNodeDataNode in dataFlowNode.Children?.Where(a => a.IsStart).OrderBy(a => a.Id) ?? Enumerable.Empty<FlowNodeDataNode>())
                            {
                                // The same list is passed in and returned, so scenes accumulate in
                                // traversal order.
                                list = await GetSceneFromNode(list, flowNodeDataNode, no, playInfo.CampNo);
                            }
                        }
                    }
                }

                // Both cache entries are written only when scenes were found, so an empty walk is
                // repeated on every call.
                if (list.Any())
                {
                    list = list.OrderBy(a => a.Path.Substring(0, 4)).ThenBy(a => a.Path.Length).ToList();

                    // This stored path list is what later calls replay in the cached branch above.
                    sceneNoDto = new ScenePathDto
                    {
                        hasChange = false,
                        PathList = list.Select(a => a.Path).ToList()
                    };
                    await cache.SetAsync("SceneNos-" + no, sceneNoDto);
                    await cache.SetAsync("SceneInfos-" + no, list);
                }
            }
            // Descending order on a boolean puts ended scenes first. LINQ ordering is stable, so
            // the path order is kept within the ended and open groups.
            if(list.Any())
                list = list.OrderByDescending(a => a.HasEnd).ToList();
            return list;
        }
        
        /// <summary>
        /// Adds every scene of the flow node, marking each with the running node's end flag, then
        /// recurses into the first started child. A chain of started nodes is flattened along a
        /// single branch.
        /// </summary>
        private async Task<List<SceneDto>> GetSceneFromNode(List<SceneDto> list, FlowNodeDataNode node, string playNo, string campNo)
        {
            if (node.SceneNodes != null)
            {
                foreach (var scene in node.SceneNodes)
                {
                    var sc = await GetPlaySceneInfo_Last(playNo, scene.Path);
                    if (sc != null)
                    {
                        // The end flag from the running scene node replaces whatever the built
                        // scene carried.
                        sc.HasEnd = scene.IsEnd;
                        list.Add(sc);
                    }

                }
            }
            // Only the first started child is followed; other started children of the same node
            // are not visited.
            var nextNode = node.Children?.FirstOrDefault(a => a.IsStart);
            if (nextNode != null)
            {
                list = await GetSceneFromNode(list, nextNode, playNo, campNo);
            }
            return list;

        }
        /// <summary>
        /// Builds a scene by scene Id rather than by path and caches it under "{no}-{sceneId}"; the
        /// play's running tree must exist, or the loader returns null.
        /// </summary>
        private async Task<SceneDto> GetSceneInfo(string no, string campNo,  SceneDataNode runScene)
        {

            var info = await CacheManager.GetCache("SceneInfoCache").GetAsync(no + "-" + runScene.Id, async () =>
            {
                try
                {
                    var detail = await CacheMangerEx.GetCampPackageDetail(CacheManager, campNo, DataCenterUrl,CampRepository);
                    
                    var sceneModel = detail?.Scenes.FirstOrDefault(a => a.Id == runScene.Id);
                    if (sceneModel != null)
                    {
                        // Serializing the package model and reading the text back as SceneDto
                        // copies the matching properties into the DTO type.
                        var dto = JsonObjectHelper.Str2Obj<SceneDto>(JsonObjectHelper.Obj2String(sceneModel));
                        var dataNode = await CacheMangerEx.GetGroupRunningInfoAsync(CacheManager, no, PlayRepository);
                        if (dataNode != null)
                        {
                            dto.HasEnd = runScene.IsEnd;

                            // Variables from the running scene are merged into the package's own
                            // variables through MergeHashtable.
                            dto.Variables = ListHelper.MergeHashtable(dto.Variables, runScene.GetVariables(true), true);
                            var list = new List<GuideModel>();
                            if (sceneModel.GuideNos.IsNotEmpty())
                            {
                                // GuideNos is a comma-separated list of ids, and ids with no
                                // matching guide in the package are skipped.
                                var gNos = sceneModel.GuideNos.Split(',');
                                foreach (var gNo in gNos)
                                {
                                    var guide = detail.Guides?.FirstOrDefault(a => a.Id == gNo);
                                    if (guide != null)
                                    {
                                        list.Add(guide);
                                    }
                                }
                            }
                            dto.GuideInfos = list;
                            dto.Attaches = await CacheMangerEx.GetSceneAttaches(CacheManager, campNo, runScene.Id, SceneMapRepository, AttachRepository);
                            return dto;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged, and the loader returns null instead of throwing.
                    LogHelper.LogError(this, ex);
                }

                return null;

            });
            
            return info;
        }

        /// <summary>
        /// A scene already known to be ended is served from its "{no}-{path}-end" entry, which
        /// GetPlaySceneInfo writes. Otherwise the normal entry is removed first, so
        /// GetPlaySceneInfo rebuilds it from the current running state instead of returning an
        /// older copy.
        /// </summary>
        private async Task<SceneDto> GetPlaySceneInfo_Last(string no, string scenePath)
        {
            // The factory returns null, so a missing "-end" entry gives null and sends the call to
            // the rebuild path.
            var dto = CacheManager.GetCache("SceneInfoCache").Get(no + "-" + scenePath + "-end", () => { return (SceneDto)null; });
            if (dto == null)
            {
                await CacheManager.GetCache("SceneInfoCache").RemoveAsync(no + "-" + scenePath);
                dto = await GetPlaySceneInfo(no, scenePath);
            }

            return dto;
        }
        /// <summary>
        /// Public entry for a single scene. WrapResult(false, true) sends a successful DTO without
        /// the ABP result wrapper, and sceneNo is used as a scene path.
        /// </summary>
        [DisableAuditing]
        [AbpAllowAnonymous]
        [WrapResult(false, true)]
        public Task<SceneDto> GetSceneInfo(string no, string sceneNo)
        {
            return GetPlaySceneInfo(no, sceneNo);
        }
        /// <summary>
        /// Finds the play's camp, then reads or builds the scene cached under "{no}-{path}". A
        /// build copies the package scene with that path, overlays the end flag and variables from
        /// the running scene, then resolves guides and attachments.
        /// </summary>
        [DisableAuditing]
        public async Task<SceneDto> GetPlaySceneInfo(string no,string scenePath)
        {
            // Only CampNo is read, and a null result is taken to mean the play does not exist.
            var playCampNo = await PlayRepository.GetAll().Where(a => a.Id == no)
                .Select(a => a.CampNo).FirstOrDefaultAsync();
            if (playCampNo == null)
            {
                CheckErrors("未查询编号为【" + no + "】到培训营！");
                return null;
            }

            var dto = await CacheManager.GetCache("SceneInfoCache").GetAsync(no + "-" + scenePath, async () =>
            {
                SceneDto sceneDto = null;
                try
                {
                    var detail = await CacheMangerEx.GetCampPackageDetail(CacheManager, playCampNo, DataCenterUrl, CampRepository);
                    var scene = detail?.Scenes.FirstOrDefault(a => a.Path == scenePath);
                    if (scene == null)
                    {
                        // A path that is not in the package makes the loader return null.
                        return null;
                    }
                    sceneDto = JsonObjectHelper.Str2Obj<SceneDto>(JsonObjectHelper.Obj2String(scene));
                    // This call can hold the request for up to about 1.75 seconds while it waits
                    // for the running tree; see GetRunScene.
                    var runScene = await GetRunScene(no, scene);
                    // Without a running scene, the end flag and variables stay as copied from the
                    // package.
                    if (runScene != null)
                    {
                        sceneDto.HasEnd = runScene.IsEnd;
                        sceneDto.Variables = ListHelper.MergeHashtable(sceneDto.Variables, runScene.GetVariables(true), true);
                    }
                    var list = new List<GuideModel>();
                    if (scene.GuideNos.IsNotEmpty())
                    {
                        var gNos = scene.GuideNos.Split(',');
                        foreach (var gNo in gNos)
                        {
                            var guide = detail.Guides?.FirstOrDefault(a => a.Id == gNo);
                            if (guide != null)
                            {
                                list.Add(guide);
                            }
                        }
                    }
                    sceneDto.GuideInfos = list;
                    sceneDto.Attaches = await CacheMangerEx.GetSceneAttaches(CacheManager, playCampNo, scene.Id, SceneMapRepository, AttachRepository);
                }
                catch (Exception ex)
                {
                    // Any failure is logged and produces null.
                    LogHelper.LogError(this, ex);
                    sceneDto = null;
                }

                return sceneDto;

            });
            // Only ended scenes are pinned under the "-end" key, while open scenes keep being
            // rebuilt through GetPlaySceneInfo_Last.
            if (dto != null && dto.HasEnd)
            {
                await CacheManager.GetCache("SceneInfoCache").SetAsync(no + "-" + scenePath + "-end", dto);
            }
            return dto;
        }

        /// <summary>
        /// Polls the play's running tree, up to 20 times, until a run scene with the same path
        /// appears, and returns null if none does. Every lookup is followed by a sleep, including a
        /// successful one, so even a first-try hit waits 300 ms.
        /// </summary>
        private async Task<SceneDataNode> GetRunScene(string no, SceneModel scene)
        {
            SceneDataNode dataScene = null;

            for (var i = 0; dataScene == null && i < 20; i++)
            {
                var dataNode = await CacheMangerEx.GetGroupRunningInfoAsync(CacheManager, no, PlayRepository);

                dataScene = dataNode?.RunSceneInfos.FirstOrDefault(a => a.Path == scene.Path);
                // The wait shrinks by 50 ms per try with a 50 ms floor: 300, 250, 200, 150, 100,
                // 50, then 50 for each remaining try. The longest total is 1050 + 14 × 50 = 1750
                // ms.
                var waitMs = 300 - i * 50;
                waitMs = (waitMs > 0) ? waitMs : 50;
                Thread.Sleep(waitMs);
            }
            return dataScene;
        }
        #endregion

        #region GetPlayScoreInfo 查询培训营成绩

        /// <summary>
        /// 查询培训营成绩
        /// </summary>
        /// <param name="no"></param>
        [DisableAuditing]
        public async Task<PlayScoreDto> GetPlayScoreInfo(string no)
        {
            // The play must exist before its scores are read; CheckErrors receives the message
            // when it does not.
            var playInfo = await GetPlayDto(no);
            if (playInfo == null)
            {
                CheckErrors("未查询编号为【" + no + "】到培训营！");
                return null;
            }
            // Score rows are kept per round, and only the row with the highest RoundIndex is
            // mapped; a play without scores returns null.
            var model = await PsRepository.GetAll()
                .Where(a => a.PlayNo == no).OrderByDescending(a=>a.RoundIndex).FirstOrDefaultAsync();
            if (model == null)
            {
                return null;
            }
            return ObjectMapper.Map<PlayScoreDto>(model);
        }

        #endregion

        #region GetPlay 获取演练明细

        /// <summary>
        /// 获取演练明细
        /// </summary>
        /// <param name="no"></param>
        public async Task<CampPlayDto> GetPlayDto(string no)
        {
            // Serves as the existence check for the log, scene and score methods, returning null
            // for an unknown number; CampName is read through the CampInfo navigation.
            var query = from p in PlayRepository.GetAllIncluding(a=>a.CampInfo)
                        select new CampPlayDto
                        {
                            Id = p.Id,
                            Name = p.Name,
                            CampNo = p.CampNo,
                            CampName = p.CampInfo.Name,
                            PlayRoleNames = p.PlayRoleNames,
                            IsPublic = p.IsPublic,
                            InvitationCode = p.InvitationCode,
                            PlayModel = p.PlayModel,
                            PlayState = p.PlayState,
                            RoundIndex = p.RoundIndex,
                            TrainingMinute = p.TrainingMinute,
                            StartDate = p.StartDate,
                            EndDate = p.EndDate
                        };
            return await query.FirstOrDefaultAsync(a => a.Id == no);
        }
        #endregion

        #region GetChildSubjectCategory 获取课程类别子级

        /// <summary>
        /// 获取课程类别子级
        /// </summary>
        /// <param name="input"></param>
        [DisableAuditing]
        public async Task<List<JsTreeDto>> GetChildSubjectCategory(EntityDto<string> input)
        {
            // The jsTree client asks for the top level with "#". Empty, "#" and "0" all map to the
            // configured root category number.
            if (input.Id.IsEmpty() || input.Id == "#" || input.Id == "0")
            {
                input.Id = IwbConsts.SubjectCategoryRootNo;
                LogHelper.LogDebug(this, input.Id);
            }
            var treeNodes = new List<JsTreeDto>();
            // Only the direct children of the requested node are loaded.
            var childCategories = await ScRepository.GetAllListAsync(a => a.ParentNo == input.Id);
            if (childCategories.Any())
            {
                foreach (var child in childCategories)
                {
                    // Children is a flag, not a list. It is true when the child has at least one
                    // sub-category, which lets the tree show an expander and fetch that level on
                    // demand. It costs one count query per child.
                    treeNodes.Add(new JsTreeDto
                    {
                        Id = child.Id,
                        Text = child.CategoryName,
                        Children = await ScRepository.CountAsync(a => a.ParentNo == child.Id) > 0
                    });
                }
            }
            return treeNodes;

        }
        #endregion
    }
}
