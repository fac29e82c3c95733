/*
 * Serves the system settings pages through a generic CRUD base: it uploads login and home
 * background images, clears caches, reloads localization text, changes setting values and lists
 * settings. Image uploads first read a folder path from a setting and, for tenant users, may
 * extend and save that path as a user-level setting. Update and the values shown by GetAll both go
 * through SettingManager, so what callers see is the current effective value for the session
 * rather than only the stored row. Caches come from the injected cache manager, and localization
 * sources come from the injected configuration.
 */
using Abp;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Configuration.Startup;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Localization.Dictionaries;
using Abp.Localization.Dictionaries.Xml;
using Abp.Localization.Sources;
using Abp.Runtime.Caching;
using Abp.Runtime.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Auditing;
using IwbZero.ToolCommon.LogHelpers;
using WeOnlineApp.CommonManager.AttachFiles;
using WeOnlineApp.BaseSystem.Settings.Dto;
using WeOnlineApp.Configuration;
using IwbZero.AppServiceBase;
using IwbZero.Authorization.Base.SystemInfo;
using IwbZero.Auditing;
using IwbZero.Localization;
using IwbZero.ToolCommon.StringModel;

namespace WeOnlineApp.BaseSystem.Settings
{
    /// <summary>
    /// 系统配置接口
    /// </summary>
    [AbpAuthorize]
    [AuditLog("系统配置", "配置")]
    public class SettingsAppService :
        IwbAsyncCrudAppService<SysSetting, SettingDto, long, IwbPagedRequestDto, SettingCreateDto, SettingUpdateDto>,
        ISettingsAppService
    {
        /// <summary>
        /// Localization configuration whose Sources and Sources.Extensions are walked by
        /// LangRefresh.
        /// </summary>
        private ILocalizationConfiguration Configuration { get; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="cacheManager"></param>
        /// <param name="repository"></param>
        public SettingsAppService(
            ICacheManager cacheManager,
            IRepository<SysSetting, long> repository,
            ILocalizationConfiguration configuration)
            : base(repository)
        {
            Configuration = configuration;
            // CacheManager is not declared in this class; assigning it here gives CacheRefresh the
            // injected cache manager.
            CacheManager = cacheManager;
        }

        #region 

        /// <summary>
        /// Fills the localized duplicate-key formatter with the localized word for a setting.
        /// </summary>
        protected override string KeyExistMessage
        {
            get
            {
                return string.Format(L("KeyExistMessageFormatter"), L("setting"));
            }
        }

        /// <summary>
        /// Fills the localized missing-key formatter with the same localized word.
        /// </summary>
        protected override string KeyNotExistMessage
        {
            get
            {
                return string.Format(L("KeyNotExistMessageFormatter"), L("setting"));
            }
        }

        /// <summary>
        /// 配置登陆背景
        /// </summary>
        /// <returns></returns>
        [AbpAuthorize("Pages.UserSysSetting.LoginImage")]
        [AuditLog("配置登陆背景")]
        public async Task LoginImage(ImageDto input)
        {
            // Checks the image content first, so an empty upload is reported as NoImageInfo.
            if (StringHelper.IsEmpty(input.ImageInfo))
            {
                ThrowError("NoImageInfo");
            }
            // The target folder is the LOGINPAGEPATH setting, resolved through GetLoginHomePath;
            // the other arguments are the fixed values login and png.
            await AttachFileManager.FileUpload(input.ImageInfo, await GetLoginHomePath("LOGINPAGEPATH"), "login", "png");
        }

        /// <summary>
        /// 配置主页背景
        /// </summary>
        /// <returns></returns>
        [AbpAuthorize("Pages.UserSysSetting.HomeImage")]
        [AuditLog("配置主页背景")]
        public async Task HomeImage(ImageDto input)
        {
            if (StringHelper.IsEmpty(input.ImageInfo))
            {
                ThrowError("NoImageInfo");
            }
            // Same flow as LoginImage, but uses the HOMEPAGEPATH setting and the name home.
            await AttachFileManager.FileUpload(input.ImageInfo, await GetLoginHomePath("HOMEPAGEPATH"), "home", "png");
        }

        /// <summary>
        /// Host sessions, which have no tenant id, get the setting value back unchanged.
        /// </summary>
        private async Task<string> GetLoginHomePath(string name)
        {
            var sessionTenantId = AbpSession.TenantId;
            // A session without a user id uses 0, so both the suffix and the user identifier use
            // 0.
            var sessionUserId = AbpSession.UserId ?? 0;
            string path = await SettingManager.GetSettingValueAsync(name);
            if (sessionTenantId.HasValue)
            {
                // The tenant and user suffix is appended only when the path does not already end
                // with the tenant id (with or without a trailing slash) or with that suffix, and
                // the user is not "admin"; the result is stored as a user-level setting, so later
                // calls for this user read the suffixed path. Example: a base of "img" with tenant
                // 3 and user 7 becomes "img/3/7".
                if (!path.EndsWith(sessionTenantId.ToString()) && !path.EndsWith(sessionTenantId + "/") &&
                    !path.EndsWith($"/{sessionTenantId}/{sessionUserId}") && AbpSession.UserName != "admin")
                {
                    path = string.Format("{0}/{1}/{2}", path, sessionTenantId, sessionUserId);
                    await SettingManager.ChangeSettingForUserAsync(new UserIdentifier(sessionTenantId, sessionUserId), name, path);
                }
            }
            // Returns either the stored value or the newly extended path.
            return path;
        }
        #endregion


        /// <summary>
        /// 刷新缓存
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [AbpAuthorize("Pages.UserSysSetting.RefreshCache")]
        [AuditLog("刷新缓存")]
        public async Task CacheRefresh(string id)
        {
            // Only user types 0 and 1 may clear caches.
            if (AbpSession.UserType != 0 && AbpSession.UserType != 1)
                ThrowError("NoPermissionOperation");
            if (string.IsNullOrEmpty(id))
            {
                // An empty or null id clears every cache in IwbCacheNames.RefreshList; any
                // other id clears only the cache with that name.
                foreach (var item in IwbCacheNames.RefreshList)
                {
                    await CacheManager.GetCache(item).ClearAsync();
                }
            }
            else
            {
                // The id is used directly as a cache name.
                await CacheManager.GetCache(id).ClearAsync();
            }
        }

        /// <summary>
        /// 刷新语言包
        /// </summary>
        [AbpAuthorize("Pages.UserSysSetting.RefreshLang")]
        [AuditLog("刷新语言包")]
        public void LangRefresh()
        {
            // This check is stricter than CacheRefresh: only user type 0 may reload languages.
            if (AbpSession.UserType != 0)
                ThrowError("NoPermissionOperation");
            //Refresh languages
            foreach (var source in Configuration.Sources)
            {
                // Only the source named "IwbZero" is reloaded; every other localization source
                // is left as loaded at startup.
                if (source.Name == IwbConsts.LocalizationSourceName)
                {
                    if (source is IDictionaryBasedLocalizationSource dictionaryBasedSource)
                    {
                        // ToList takes a snapshot of the matching extensions before the loop runs.
                        foreach (var patchSource in Configuration.Sources.Extensions.Where(e => e.SourceName == source.Name).ToList())
                        {
                            // Extensions whose provider is not the XML file provider are skipped.
                            var xmlFileLocalizationDictionaryProvider = patchSource.DictionaryProvider as IwbXmlFileLocalizationDictionaryProvider;
                            if (xmlFileLocalizationDictionaryProvider != null)
                            {
                                // Refresh runs before Dictionaries is read, so the reloaded
                                // dictionaries, not the previous ones, are merged into the live
                                // source.
                                xmlFileLocalizationDictionaryProvider.Refresh(dictionaryBasedSource.Name);

                                foreach (var dictionary in xmlFileLocalizationDictionaryProvider.Dictionaries.Values)
                                {
                                    dictionaryBasedSource.Extend(dictionary);
                                }
                            }
                        }
                    }
                    // Logged once for each matching source, even when it is not dictionary based.
                    LogHelper.LogDebug(this, "Refreshed localization source: " + source.Name);
                }
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        [AbpAuthorize("Pages.SystemMg.SettingMg.Update")]
        public override async Task Update(SettingUpdateDto input)
        {
            // Changes go through SettingManager, keyed by input.Name, and not through the
            // repository. A tenant session writes only when the value differs from the current
            // effective value; for example, with current value a and input a, nothing is written.
            // A host session always writes at application level.
            if (AbpSession.TenantId.HasValue)
            {
                var oldValue = await SettingManager.GetSettingValueAsync(input.Name);
                if (input.Value != oldValue)
                {
                    await SettingManager.ChangeSettingForTenantAsync(AbpSession.TenantId.Value, input.Name, input.Value);
                }
            }
            else
            {
                await SettingManager.ChangeSettingForApplicationAsync(input.Name, input.Value);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        [DisableAuditing]
        [AbpAuthorize("Pages.SystemMg.SettingMg.Query")]
        public override async Task<PagedResultDto<SettingDto>> GetAll(IwbPagedRequestDto input)
        {
            // The permission check runs before any query.
            CheckGetAllPermission();
            int totalCount;
            List<SysSetting> entities;
            // With the tenant filter off, host rows and tenant 1 rows are visible whatever the
            // session's tenant is.
            using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
            {
                var query = CreateFilteredQuery(input);
                // User names administrator and systemHost see every type; all others see only Type
                // 1 rows. Rows belonging to tenants other than 1 are always excluded.
                query = query.Where(a => 
                    (AbpSession.UserName == "administrator" || AbpSession.UserName == "systemHost" || a.Type == 1)
                 && (a.TenantId == null || a.TenantId == 1)
                );
                query = ApplyFilter(query, input);
                // The count is taken after filtering but before sorting and paging, so totalCount
                // covers every matching row.
                totalCount = await AsyncQueryableExecuter.CountAsync(query);
                query = ApplySorting(query, input);
                query = ApplyPaging(query, input);
                entities = await AsyncQueryableExecuter.ToListAsync(query);
            }
            return new PagedResultDto<SettingDto>(
                totalCount,
                entities.Select(MapEntityToDto).ToList()
            );
        }

        private SettingDto MapEntityToDto(SysSetting entity)
        {
            var keyValue = MapToEntityDto(entity);
            // Replaces the mapped Value with SettingManager's effective value for the current
            // session, which can differ from the row's stored value. This runs once per listed
            // entity.
            keyValue.Value = SettingManager.GetSettingValue(entity.Name);
            return keyValue;
        }
    }
}
