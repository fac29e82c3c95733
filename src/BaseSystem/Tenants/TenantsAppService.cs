/*
 * Manages tenants on top of the generic CRUD base: it pages them, offers them as dropdown items or
 * an HTML option string, and creates, updates or deletes them under per-action permissions. Create
 * is the involved path. It maps the input, stores the encrypted default connection string and
 * saves the tenant to obtain its id. It then switches the unit of work to that tenant to add
 * static roles, grant the admin role all permissions, create the admin user, link user to role and
 * set the system name. Each save in that chain exists because the next step needs a
 * database-assigned id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.WebPages;

using Abp.Application.Services.Dto;
using Abp.Authorization;
using Abp.AutoMapper;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using Abp.Runtime.Security;
using Abp.UI;
using IwbZero.AppServiceBase;
using WeOnlineApp.BaseSystem.Tenants.Dto;
using WeOnlineApp.Authorization.Roles;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.MultiTenancy;
using Abp.Domain.Entities;
using IwbZero.Authorization.Base.SystemInfo;
using Abp.Auditing;

namespace WeOnlineApp.BaseSystem.Tenants
{
    /// <summary>
    /// Tenant application service.
    /// </summary>
    [AbpAuthorize]
    public class TenantsAppService : IwbAsyncCrudAppService<Tenant, TenantDto, int, IwbPagedRequestDto, TenantCreateDto, TenantUpdateDto>, ITenantsAppService
    {
        private readonly TenantManager _tenantManager;
        private readonly IRepository<SysSetting, long> _settingRepository;
        /// <summary>
        /// Used only in Create, inside the new tenant's scope, to add static roles and grant
        /// permissions.
        /// </summary>
        private readonly RoleManager _roleManager;
        private readonly UserManager _userManager;

        /// <summary>Initializes the tenants application service.</summary>
        /// <param name="cacheManager">The cache manager.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="tenantManager">The tenant manager.</param>
        /// <param name="roleManager">The role manager.</param>
        /// <param name="userManager">The user manager.</param>
        public TenantsAppService(
            ICacheManager cacheManager,
            IRepository<Tenant, int> repository,
            TenantManager tenantManager,
            RoleManager roleManager,
            UserManager userManager,
            IRepository<SysSetting, long> settingRepository)
            : base(repository, "")
        {
            _tenantManager = tenantManager;
            _roleManager = roleManager;
            _userManager = userManager;
            _settingRepository = settingRepository;
            // Stored on the inherited property rather than a private field.
            CacheManager = cacheManager;
        }

        /// <summary>
        /// 主键是否自动生成
        /// </summary>
        protected override bool KeyIsAuto
        {
            // Plain auto-property, so it reads false unless something sets it.
            get;
            set;
        }

        /// <summary>
        /// 检索全部数据，用于下拉框，表单绑定等。
        /// </summary>
        /// <returns>The selectList.</returns>
        [DisableAuditing]
        public override async Task<List<SelectListItem>> GetSelectList()
        {
            // Loads every tenant with no filter or paging, so the list grows with the tenant
            // count.
            var data = await Repository.GetAllListAsync();

            // The first entry is a preselected placeholder with an empty value, so a form that
            // submits it sends no tenant.
            var list = new List<SelectListItem> { new SelectListItem { Text = "请选择...", Value = "", Selected = true } };

            foreach (var item in data)
            {
                var p = new SelectListItem();
                p.Text = item.Name;
                // Items are keyed by TenancyName, not the numeric Id.
                p.Value = item.TenancyName;
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// 检索全部数据，用于下拉框，表单绑定等。
        /// </summary>
        /// <returns>The selectList.</returns>
        [DisableAuditing]
        public override async Task<string> GetSelectStr()
        {
            var data = await Repository.GetAllListAsync();

            var str = "<option value=\"\" selected>请选择...</option>";

            foreach (var item in data)
            {
                // Both name and value are HTML-encoded before being concatenated into markup,
                // since the result is raw HTML text.
                str += "<option value=\"" + HttpUtility.HtmlEncode(item.TenancyName) + "\">" + HttpUtility.HtmlEncode(item.Name) + "</option>";
            }
            return str;
        }


        [DisableAuditing]
        [AbpAuthorize("Pages.SystemMg.TenantMg.Query")]
        public override async Task<PagedResultDto<TenantDto>> GetAll(IwbPagedRequestDto input)
        {
            var query = CreateFilteredQuery(input);

            query = ApplyFilter(query, input);

            // Counted after filtering but before paging, so the total reflects every match, not
            // just the current page.
            var count = await AsyncQueryableExecuter.CountAsync(query);

            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);

            var objs = await AsyncQueryableExecuter.ToListAsync(query);

            return new PagedResultDto<TenantDto>(
                count,
                objs.Select(MapToEntityDto).ToList()
            );
        }
        [AbpAuthorize("Pages.SystemMg.TenantMg.Create")]
        public override async Task Create(TenantCreateDto input)
        {
            // Mapping copies the caller's connection string, but the next steps overwrite it on
            // both the input and the entity.
            var tenant = ObjectMapper.Map<Tenant>(input);
            // Whatever connection string the caller sent is replaced by the "Default" entry from
            // App.config, so every new tenant points at the application's own database.
            input.ConnectionString = WebConfigurationManager.ConnectionStrings["Default"].ToString();
            // A non-empty string is stored encrypted; an empty one becomes null.
            tenant.ConnectionString = input.ConnectionString.IsEmpty() ? null : SimpleStringCipher.Instance.Encrypt(input.ConnectionString);
            await _tenantManager.CreateAsync(tenant);
            await CurrentUnitOfWork.SaveChangesAsync(); // To get new tenant's id.

            // Everything in this block runs as the new tenant, so its roles, user and setting
            // belong to it rather than to the caller's tenant.
            using (CurrentUnitOfWork.SetTenantId(tenant.Id))
            {
                //Create static roles for new tenant
                var staticRoles = Role.CreateStaticRoles(tenant.Id);

                CheckErrors(await _roleManager.CreateStaticRoles(tenant.Id, staticRoles));

                await CurrentUnitOfWork.SaveChangesAsync(); // To get static role ids

                //grant all permissions to admin role
                var adminRole = _roleManager.Roles.Single(r => r.Name == Role.AdminRoleName);

                await _roleManager.GrantAllPermissionsAsync(adminRole);

                User adminUser = User.CreateTenantAdminUser(tenant.Id);

                CheckErrors(await _userManager.CreateAsync(adminUser));
                await CurrentUnitOfWork.SaveChangesAsync(); // To get admin user's id
                //Assign admin user to admin role!
                CheckErrors(await _userManager.AddToRoleAsync(adminUser.Id, adminRole.Name));
                await CurrentUnitOfWork.SaveChangesAsync();
                // Names the tenant's system after the tenant's Name.
                await SettingManager.ChangeSettingForTenantAsync(tenant.Id, "SYSTEMNAME", tenant.Name);
            }
            return;
        }
        [AbpAuthorize("Pages.SystemMg.TenantMg.Update")]
        public override async Task Update(TenantUpdateDto input)
        {
            // Permission is checked here; the persisting work is in the inherited UpdateEntity.
            await UpdateEntity(input);
        }
        [AbpAuthorize("Pages.SystemMg.TenantMg.Delete")]
        public override async Task Delete(EntityDto<int> input)
        {
            // Only the Id of the input is used; the entity is loaded through the tenant manager
            // and passed to its delete.
            var tenancy = await _tenantManager.GetByIdAsync(input.Id);
            await _tenantManager.DeleteAsync(tenancy);
        }
    }
}
