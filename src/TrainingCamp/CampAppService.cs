/*
 * Runs training camp management as an ABP application service: create, update, delete and query of
 * CampInfo records, HTML option lists for camps, packages and attachments, per-scene attachment
 * mapping, behavior tag setup and a SignalR chat broadcast. Package data such as scenes, tags and
 * roles comes from CacheMangerEx helpers, keyed by package number and the data-center address read
 * from settings. A new camp starts in state 1. ChangeState moves it to state 2 only when behavior
 * tags are set. CheckEntity runs before deleting, changing state and reading or editing
 * attachments and tags, and reports an error for a camp already in state 2.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using Abp.UI;
using IwbZero.AppServiceBase;
using IwbZero.Auditing;
using IwbZero.ToolCommon.StringModel;
using Microsoft.AspNet.SignalR;
using WeEngine.CommonDto.WeInfo;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.Configuration.Cache;
using WeOnlineApp.Hubs;
using WeOnlineApp.TrainingCamp.Dto;
using WeOnlineApp.TrainingCampPlay.Dto;

namespace WeOnlineApp.TrainingCamp
{
    /// <summary>
    /// The class-level AbpAuthorize requires a logged-in user for every method, including those
    /// without their own permission name, such as ChangeState, GetPackageSetting and Chat.
    /// </summary>
    [AbpAuthorize]
    [AuditLog("培训营信息")]
    public class CampAppService : IwbAsyncCrudAppService<CampInfo, CampDto, string, IwbPagedRequestDto, CampCreateDto, CampUpdateDto>, ICampAppService
    {
        /// <summary>
        /// The scene map and attachment repositories let one service cover both the camp table and
        /// its attachment records; the cache manager is shared with the CacheMangerEx lookups.
        /// </summary>
        public CampAppService(ICacheManager cacheManager, IRepository<CampInfo, string> repository, IRepository<CampSceneMapInfo> sceneMapRepository, IRepository<SysAttachFile> attachRepository)
            : base(repository, "Id")
        {
            SceneMapRepository = sceneMapRepository;
            AttachRepository = attachRepository;
            CacheManager = cacheManager;
            // The hub context comes from SignalR's global connection manager, so Chat can push to
            // clients from a plain service call with no hub instance.
            IwbHubContext = GlobalHost.ConnectionManager.GetHubContext<IwbHub>();
        }

        /// <summary>
        /// Set once in the constructor and used only by Chat.
        /// </summary>
        protected IHubContext IwbHubContext { get; }

        /// <summary>
        /// Has no initializer, so it stays false; Create assigns the Id itself from AppGuidManager.
        /// </summary>
        protected override bool KeyIsAuto { get; set; }

        /// <summary>
        /// Read from settings on every access, so a changed setting applies to the next package
        /// lookup.
        /// </summary>
        private string DataCenterUrl => SettingManager.GetSettingValue("WEDATACENTERIP");

        /// <summary> 附件仓储接口 </summary>
        protected IRepository<SysAttachFile> AttachRepository { get; }

        /// <summary> 培训营情景附件映射表仓储接口 </summary>
        protected IRepository<CampSceneMapInfo> SceneMapRepository { get; }

        /// <summary>   获取下拉列表。 </summary>
        /// <returns>   异步的下拉列表。 </returns>
        [DisableAuditing]
        public override async Task<List<SelectListItem>> GetSelectList()
        {
            // Loads every camp with no filter or paging, so the list grows with the table.
            var list = await Repository.GetAllListAsync();
            // The first entry is a selected placeholder with an empty value, so a form with no
            // camp chosen posts an empty string.
            var selectList = new List<SelectListItem> { new SelectListItem { Text = "请选择...", Value = "", Selected = true } };
            foreach (var item in list)
            {
                selectList.Add(new SelectListItem
                {
                    Value = item.Id,
                    Text = item.Name
                });
            }
            return selectList;
        }

        /// <summary> 多个下拉菜单字符串  </summary>
        /// <returns></returns>
        [DisableAuditing]
        public override async Task<string> GetSelectStr()
        {
            // Same data as GetSelectList, but built as raw option markup for pages that inject
            // HTML directly.
            var list = await Repository.GetAllListAsync();
            var menu = "<option value=\"\" selected>请选择...</option>";
            foreach (var item in list)
            {
                // Id and Name are HTML-encoded, so a camp name containing quotes or angle brackets
                // does not break the markup.
                menu += $"<option value=\"{System.Net.WebUtility.HtmlEncode(item.Id)}\">{System.Net.WebUtility.HtmlEncode(item.Name)}</option>";
            }
            return menu;
        }

        /// <summary>   获取方案包下拉字符串。 </summary>
        /// <returns>   异步的下拉字符串。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public Task<string> GetPackageSelectStr()
        {
            // Package list comes from the cache helper, not the local database, and may be null or
            // empty; either way only the placeholder option is returned.
            var packages = CacheMangerEx.GetPackageInfos(CacheManager, DataCenterUrl);
            var menu = "<option value=\"\" selected>请选择方案包...</option>";
            if (packages != null && packages.Any())
            {
                foreach (WePackageDto package in packages)
                {
                    // Each option carries the engine model type and name as data attributes, so
                    // the page can read them when a package is picked without another request.
                    menu += $"<option value=\"{package.Id}\" data-model-type=\"{package.EngineModelType}\" data-model-name=\"{package.EngineModelName}\">{package.PackageName}</option>";
                }
            }
            // Nothing here awaits, so the string is wrapped in a completed task to fit the async
            // interface.
            return Task.FromResult(menu);
        }

        /// <summary>   获取附件下拉字符串。 </summary>
        /// <param name="no">   编号。 </param>
        /// <returns>   异步的下拉字符串。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Attach")]
        public async Task<string> GetAttachSelectStr(string no)
        {
            // Attachments belong to a camp when they are tagged Train/Camp and their SourceKey
            // starts with the camp number; this is a prefix match, not an exact one.
            var attachList = await AttachRepository.GetAllListAsync(a => a.TableName == "Train" && a.ColumnName == "Camp" && a.SourceKey.StartsWith(no));
            var menu = "<option value=\"\" selected>请选择附件...</option>";
            if (attachList != null && attachList.Any())
            {
                foreach (var attach in attachList)
                {
                    // Option values are attachment numbers, the same values that AttachFile stores
                    // in a mapping's comma-separated AttachNos.
                    menu += $"<option value=\"{System.Net.WebUtility.HtmlEncode(attach.AttachNo)}\" >{System.Net.WebUtility.HtmlEncode(attach.FileTitle)}</option>";
                }
            }
            return menu;
        }

        /// <summary> 新增培训营。   </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <returns></returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Create")]
        public override async Task Create(CampCreateDto input)
        {
            // Every new camp starts in state 1; only ChangeState with tags set moves it to state
            // 2.
            input.CampState = 1;
            //创建编号
            input.Id = await AppGuidManager.GetNextRecordIdAsync(DataLibType.Train);
            await CreateEntity(input);
        }

        /// <summary> 修改培训营。    </summary>
        /// <param name="input">    传入的参数。</param>
        /// <returns></returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Update")]
        public override async Task Update(CampUpdateDto input)
        {
            // Unlike Delete and ChangeState, this path does not go through CheckEntity, so the
            // state-2 check is not applied here.
            await UpdateEntity(input);
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task ChangeState(CampStateDto input)
        {
            // CheckEntity reports an error when the camp is missing or already in state 2, so a
            // state-2 camp cannot be changed again through this method.
            var entity = await CheckEntity(input.Id);
            //引用培训课程方案激活
            if (input.CampState == 2)
            {
                //检查是否有标签
                if (entity.EvalBehaviorTags.IsEmpty())
                {
                    // Activation needs at least one behavior tag; EvalBehaviorTags is set only
                    // through BehaviorTag.
                    CheckErrors("请先配置培训营的能力标签，再激活培训营！");
                }
            }
            // Any other requested state value is written as given, with no range check.
            entity.CampState = input.CampState;
            await Repository.UpdateAsync(entity);
        }

        /// <summary> 删除培训营。  </summary>
        /// <param name="input">    传入的参数。</param>
        /// <returns></returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Delete")]
        public override async Task Delete(EntityDto<string> input)
        {
            //检查编号
            await CheckEntity(input.Id);

            //执行删除
            await DeleteEntity(input, true);
        }

        /// <summary>   获取培训课程列表。   </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <returns>   异步的列表信息 。        </returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<PagedResultDto<CampDto>> GetAll(IwbPagedRequestDto input)
        {
            // The total is counted after filtering but before sorting and paging, so it reports
            // all matches, not just the page size.
            var query = CreateFilteredQuery(input);
            //条件过滤
            query = ApplyFilter(query, input);
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);
            //排序
            query = ApplySorting(query, input);
            //数据分页
            query = ApplyPaging(query, input);
            // The projection runs in the query, so only these columns are read from the database.
            var dtoQuery = query.Select(a => new CampDto
            {
                Id = a.Id,
                Name = a.Name,
                PackageName = a.PackageName,
                Organizer = a.Organizer,
                ContactInfo = a.ContactInfo,
                CampState = a.CampState,
                RoundScore = a.RoundScore,
                StartDate = a.StartDate,
                EndDate = a.EndDate,
                MaxTrainingMinute = a.MaxTrainingMinute,
                SubjectPoint = a.SubjectPoint,
                SubjectType = a.SubjectType
            });
            // Example: 23 matching camps with SkipCount 20 and MaxResultCount 10 returns 3 items
            // and a total of 23.
            var list = await AsyncQueryableExecuter.ToListAsync(dtoQuery);
            return new PagedResultDto<CampDto>(totalCount, list);
        }

        /// <summary>   获取当前的培训课程信息。  </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <returns>   异步的培训课程信息。     </returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<CampDto> GetDto(EntityDto<string> input)
        {
            var entity = await GetEntity(input);
            // GetEntity returns FirstOrDefault, so a missing Id passes null to MapToEntityDto.
            return MapToEntityDto(entity);
        }

        /// <summary>   获取当前的培训信息。   </summary>
        /// <param name="id">   信息。 </param>
        /// <returns>   异步的培训信息。     </returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<CampDto> GetDtoById(string id)
        {
            // Same lookup as GetEntity, taking the raw id instead of a DTO.
            var entity = await GetEntityById(id);
            return MapToEntityDto(entity);
        }

        /// <summary>   获取当前的培训课程信息。   </summary>
        /// <param name="no">   培训信息。 </param>
        /// <returns>   异步的培训课程信息。       </returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<CampDto> GetDtoByNo(string no)
        {
            // Goes through the override below, which first checks that a key field name is
            // configured.
            var entity = await GetEntityByNo(no);
            return MapToEntityDto(entity);
        }

        /// <summary>   获取当前的培训课程  </summary>
        /// <remarks>
        /// 系统会根据提供的编号检索符合条件的培训课程 。
        /// </remarks>
        /// <exception cref="UserFriendlyException">    没有找到符合条件的培训课程 。 </exception>
        /// <param name="input">        传入的参数。 </param>
        /// <returns>   异步的培训课程 。</returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<CampInfo> GetEntity(EntityDto<string> input)
        {
            // Goes straight to GetEntityById, so the result is null when no camp matches.
            return await GetEntityById(input.Id);
        }

        /// <summary>   获取当前的培训课程信息。   </summary>
        /// <param name="id">   编号。 </param>
        /// <returns>   异步的培训课程信息。 </returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<CampInfo> GetEntityById(string id)
        {
            // Looks up by primary key Id only; there is no state check here, unlike CheckEntity.
            return await Repository.FirstOrDefaultAsync(a => a.Id == id);
        }

        /// <summary>   获取当前的培训课程信息。  </summary>
        /// <remarks>
        /// 系统会根据提供的编号检索符合条件的培训课程 。如果系统对象的 LoginInfo 包含租户信息的话会自动进行控制。
        /// </remarks>
        /// <exception cref="UserFriendlyException">    没有找到符合条件的培训课程 。 </exception>
        /// <param name="no">   编号。 </param>
        /// <returns>   异步的培训课程信息。 </returns>
        [DisableAuditing]
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public override async Task<CampInfo> GetEntityByNo(string no)
        {
            // KeyFiledName comes from the base class; the lookup by number needs it, so an empty
            // value is reported before calling the base.
            if (string.IsNullOrEmpty(KeyFiledName))
                ThrowError("NoKeyFieldName");
            return await base.GetEntityByNo(no);
        }

        /// <summary>   检查附件。      </summary>
        /// <param name="no">   编号。 </param>
        /// <returns>   异步的字符串。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Attach")]
        [DisableAuditing]
        public async Task<string> CheckAttach(string no)
        {
            // Used as a gate: the camp must exist and not be in state 2 before the attachment page
            // link is returned.
            var entity = await CheckEntity(no);
            // Example: camp Id T001 gives the path /Train/CampAttach/T001.
            return "/Train/CampAttach/" + entity.Id;
        }

        /// <summary>   附件配置，包括场景和附件的关系配置。 </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <returns>   <see cref="System.Threading.Tasks.Task" />。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Attach")]
        [AuditLog("配置附件")]
        public async Task AttachFile(CampSceneAttachDto input)
        {
            //1 检查培训营培训，编号格式和档案不检查，防止方案包修改，导致原有配置文件不能查看
            var entity = await CheckEntity(input.CampNo);

            //2 检查是否已经有附件配置了
            var sceneAttach =
                await SceneMapRepository.FirstOrDefaultAsync(
                    a => a.CampNo == entity.Id && a.SceneNo == input.SceneNo);
            // At most one mapping row per camp and scene: a new one is inserted, and an existing
            // one has its attachment list replaced as a whole.
            if (sceneAttach == null)
            {
                // CampNo uses input.CampNo, which equals entity.Id because CheckEntity found the
                // camp by that value.
                sceneAttach = new CampSceneMapInfo
                {
                    CampNo = input.CampNo,
                    SceneNo = input.SceneNo,
                    SceneName = input.SceneName,
                    AttachNos = input.AttachNos
                };
                // This branch does not touch SceneInfoCache.
                await SceneMapRepository.InsertAsync(sceneAttach);
            }
            else
            {
                sceneAttach.AttachNos = input.AttachNos;
                // The update is saved before the cache entries are removed, so a reader that
                // reloads after removal gets the new list.
                await SceneMapRepository.UpdateAsync(sceneAttach);

                await CurrentUnitOfWork.SaveChangesAsync();
                // Scene data is cached under two keys per camp and scene, plain and with an A-
                // prefix; both are removed.
                await CacheManager.GetCache("SceneInfoCache").RemoveAsync($"{entity.Id}-{input.SceneNo}");
                await CacheManager.GetCache("SceneInfoCache").RemoveAsync($"A-{entity.Id}-{input.SceneNo}");
            }
        }

        /// <summary>   删除情景附件。  </summary>
        /// <remarks>
        /// 选择删除附件的操作。如果附件已经配置到情景中则提示删除错误。
        /// </remarks>
        /// <param name="no">   编号。 </param>
        /// <returns>   <see cref="System.Threading.Tasks.Task" />。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Attach")]
        [AuditLog("删除情景附件")]
        public async Task DeleteAttach(string no)
        {
            //检查附件是否已经被配置，配置了就不能删除
            if (await SceneMapRepository.FirstOrDefaultAsync(a => a.AttachNos.Contains(no)) != null)
            {
                // Any mapping whose AttachNos string contains the given number as a substring
                // blocks the delete; the return keeps the delete from running if CheckErrors comes
                // back.
                CheckErrors("此附件已被配置，无法删除！");
                return;
            }

            //删除主表
            await AttachRepository.DeleteAsync(a => a.AttachNo == no);
        }

        /// <summary>   查看场景附件。        </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <param name="no">       编号。       </param>
        /// <returns>   <see cref="PagedResultDto" />。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Attach")]
        [DisableAuditing]
        public async Task<PagedResultDto<CampSceneAttachDto>> GetSceneAttaches(IwbPagedRequestDto input, string no)
        {
            //2 检查培训营培训，编号格式和档案不检查，防止方案包修改，导致原有配置文件不能查看
            var entity = await CheckEntity(no);

            //4 查询附件表
            var sceneAttach = await SceneMapRepository.GetAllListAsync(a => a.CampNo == no);

            //5 对场景数量进行分页
            //这里进行了去重，场景中可能会有重名的情景
            var scenes = GetPackageDetail(entity.PackageNo).Scenes.IwbDistinct(a => a.Id).ToList();
            //条件过滤
            scenes = ApplyFilter(scenes.AsQueryable(), input).ToList();
            // Counted after filtering but before paging, so the pager sees the full number of
            // distinct scenes.
            var totalCount = scenes.Count;
            //分页
            scenes = scenes.OrderBy(a => a.Id).Skip(input.SkipCount).Take(input.MaxResultCount).ToList();

            //6 循环情景
            var dtoList = new List<CampSceneAttachDto>();
            // Example: 25 distinct scenes with SkipCount 10 and MaxResultCount 10 yields the 11th
            // to 20th scenes by Id, with total 25.
            foreach (var scene in scenes)
            {
                // Every scene on the page gets a row, whether or not it has a mapping, so unmapped
                // scenes show with no attachments.
                var dto = new CampSceneAttachDto
                {
                    //7 获取附件下拉列表
                    SceneNo = scene.Id,
                    SceneName = scene.Name,
                    CampNo = no,
                    CampName = entity.Name
                };

                // The mappings for this camp were loaded once before the loop; each scene is
                // matched in memory by SceneNo.
                var dtoAttach = sceneAttach.FirstOrDefault(a => a.SceneNo == scene.Id);
                //8 检查是否附件已经配置过数据，如果已经有配置过
                if (dtoAttach != null)
                {
                    dto.AttachNos = dtoAttach.AttachNos;
                    dto.AttachInfos = new List<CampAttachDto>();
                    // AttachNos holds comma-separated attachment numbers; a null list leaves
                    // AttachInfos empty.
                    var attaches = dtoAttach.AttachNos?.Split(',');
                    //9 查询每个附件的明细，并进行团注
                    if (attaches != null)
                        foreach (var aNo in attaches)
                        {
                            // One database query per attachment number; numbers with no matching
                            // attachment row are skipped silently.
                            var attachModel =
                                await
                                    AttachRepository.FirstOrDefaultAsync(a => a.AttachNo == aNo);
                            if (attachModel != null)
                                dto.AttachInfos.Add(new CampAttachDto
                                {
                                    AttachNo = aNo,
                                    CampNo = no,
                                    FileType = attachModel.FileType,
                                    FileTitle = attachModel.FileTitle,
                                    FileName = attachModel.FileName,
                                    FilePath = attachModel.FilePath
                                });
                        }
                }
                // Rows keep the scene order from the paged list.
                dtoList.Add(dto);
            }
            return new PagedResultDto<CampSceneAttachDto>(totalCount, dtoList);
        }

        /// <summary>   获取附件文件。        </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <param name="no">       编号。       </param>
        /// <returns>   异步的分页的 <see cref="CampAttachDto" />。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Attach")]
        [DisableAuditing]
        public async Task<PagedResultDto<CampAttachDto>> GetAttachFiles(IwbPagedRequestDto input, string no)
        {
            //1 查询附件表
            var query = AttachRepository.GetAll().Where(a => a.TableName == "Train" && a.ColumnName == "Camp" && a.SourceKey.StartsWith(no)).Select(a => new CampAttachDto
            {
                AttachNo = a.AttachNo,
                CampNo = no,
                FileName = a.FileName,
                FilePath = a.FilePath,
                FileType = a.FileType,
                FileTitle = a.FileTitle,
                FileExt = a.FileExt
            });

            // The filter runs on the projected DTO query, so filter fields must match
            // CampAttachDto property names.
            query = ApplyFilter(query, input);

            // Counted before paging, so the total covers all of the camp's attachments.
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);
            //排序
            query = query.OrderBy(a => a.CampNo);
            // Sorting is by CampNo, which is the same constant for every row, so page order
            // depends on the database.
            query = query.Skip(input.SkipCount).Take(input.MaxResultCount);
            // Runs the query through Entity Framework's ToListAsync, unlike the other list
            // methods, which go through AsyncQueryableExecuter.
            var list = await query.ToListAsync();
            return new PagedResultDto<CampAttachDto>(totalCount, list);
        }

        /// <summary>   查看标签配置。        </summary>
        /// <param name="no">   编号。       </param>
        /// <returns>   异步的培训课程标签 DTO。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Tag")]
        [DisableAuditing]
        public async Task<CampTagDto> GetBehaviorTags(string no)
        {
            //1 检查培训营培训，编号格式和档案不检查，防止方案包修改，导致原有配置文件不能查看
            var entity = await CheckEntity(no);

            //2.1 获取已经配置的标签
            var dto = new CampTagDto
            {
                CampNo = no,
                BehaviorTagNos = entity.EvalBehaviorTags
            };

            //3 获取方案包的详细信息
            var package = GetPackageDetail(entity.PackageNo);

            //2.2 标签去重复
            dto.AllTags =
                package.BehaviorTags.IwbDistinct(a => a.TagNo).OrderBy(a => a.TagNo).ToList();

            //4 进行标签团示
            dto.AllTags = dto.AllTags.OrderBy(a => a.TagNo).ToList();
            // BehaviorTagNos holds the camp's chosen tags, and AllTags holds every tag of the
            // package, unique by TagNo and sorted, for the page to mark the chosen ones.
            return dto;
        }

        /// <summary>   配置行为标签。        </summary>
        /// <param name="input">    传入的参数。 </param>
        /// <returns>   <see cref="T:System.Threading.Tasks.Task" />。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Tag")]
        [AuditLog("配置标签")]
        public async Task BehaviorTag(CampTagDto input)
        {
            //1 检查培训营培训，编号格式和档案不检查，防止方案包修改，导致原有配置文件不能查看
            var entity = await CheckEntity(input.CampNo);

            // The whole selection is replaced by the submitted value; an empty submission clears
            // the tags, and ChangeState then refuses activation.
            entity.EvalBehaviorTags = input.BehaviorTagNos;

            // Goes through CheckEntity above, so tags cannot be changed once the camp is in state
            // 2.
            await Repository.UpdateAsync(entity);

            //如果提交成功的话清除缓存
            await CacheManager.GetCache("CampInfoCache").RemoveAsync("TAG" + input.CampNo);
        }

        /// <summary>   获取方案包设置。    </summary>
        /// <param name="id">           标识。 </param>
        /// <param name="packageNo">    编号。 </param>
        /// <returns>   <see cref="PackageSettingDto" />。 </returns>
        public async Task<PackageSettingDto> GetPackageSetting(string id, string packageNo)
        {
            // Created before the check so the defaults below can be filled from the package.
            var dto = new PackageSettingDto();
            if (packageNo.IsEmpty())
            {
                // An empty package number is reported and null returned; callers must handle a
                // null result.
                CheckErrors("方案包编号不能为空！");
                return null;
            }
            // Defaults come from the package: its roles, auto-assess flag and variable, with no
            // role names and a score of 0.
            var package = CacheMangerEx.GetPackageInfo(CacheManager, packageNo, DataCenterUrl);
            dto.AllRoles = package.AllRoles;
            dto.AssessAuto = package.AssessAuto;
            dto.AssessRoleNames = "";
            dto.RoundScore = 0M;
            dto.Variable = package.Variable;
            //是否自动评定角色，如果是自动评定的，这情获取上一次
            if (id.IsNotEmpty() && id != "none")
            {
                var camp = await Repository.FirstOrDefaultAsync(a => a.Id == id);
                if (camp == null)
                {
                    // An unknown camp id is reported and null returned instead of falling back to
                    // the defaults.
                    CheckErrors($"未查询编号为【{id}】到培训营！");
                    return null;
                }
                // Saved camp values override the defaults only when the camp still uses the same
                // package; after a package change, the new package defaults apply.
                if (camp.PackageNo == packageNo)
                {
                    // Set to true whenever the package matches, whatever the package's own flag
                    // was.
                    dto.AssessAuto = true;
                    dto.AssessRoleNames = camp.AssessRoleNames;
                    // A saved score of 0 counts as unset: a score of 0 keeps the default 0, and a
                    // score of 5 returns 5; an empty Variable likewise keeps the package value.
                    dto.RoundScore = camp.RoundScore == 0M ? dto.RoundScore : camp.RoundScore;
                    dto.Variable = camp.Variable.IsEmpty() ? dto.Variable : camp.Variable;
                }
            }
            return dto;
        }

        /// <summary>   获取方案包详情。 </summary>
        /// <param name="no">   编号。 </param>
        /// <returns>   <see cref="WePackageDetailDto" />。 </returns>
        [AbpAuthorize("Pages.TrainMg.CampMg.Query")]
        public WePackageDetailDto GetPackageDetail(string no)
        {
            // Returns whatever the cache helper returns; callers here read Scenes and BehaviorTags
            // from it directly.
            return CacheMangerEx.GetPackageDetail(CacheManager, no, DataCenterUrl);
        }

        #region 实时信息聊天

        /// <summary>   聊天。  </summary>
        /// <remarks>
        /// 可以通过此接口发送会话消息。
        /// </remarks>
        /// <param name="input">    传入的参数。  </param>
        [DisableAuditing]
        public void Chat(ChatDto input)
        {
            // Sends to every client in the WeOnlineAppGroup group through the dynamic getCampChat
            // client method; the payload is turned into a string with Obj2String before sending.
            IwbHubContext.Clients.Group("WeOnlineAppGroup")
                .getCampChat(new
                {
                    HostPic = AbpSession.AvatarImagePath,
                    input.Msg,
                    HostId = AbpSession.UserId ?? 0,
                    HostName = AbpSession.UserName,
                    HostTrueName = AbpSession.RealName
                }.Obj2String());
        }

        #endregion

        #region 内部方法

        /// <summary>
        /// Shared guard for commands on a camp: finds it by Id, reports a missing camp and returns
        /// null, and reports an error for a camp already in state 2.
        /// </summary>
        private async Task<CampInfo> CheckEntity(string no)
        {
            var entity = await Repository.FirstOrDefaultAsync(a => a.Id == no);
            if (entity == null)
            {
                CheckErrors($"未查询编号为【{no}】到培训营！");
                // A null return means the camp was not found; callers use the result without a
                // null check.
                return null;
            }
            if (entity.CampState == 2)
            {
                // Unlike the not-found case, the entity is still returned after this report.
                CheckErrors("培训营已激活，不能操作！");
            }
            // In this case the camp exists and is not in state 2.
            return entity;
        }

        #endregion
    }
}
