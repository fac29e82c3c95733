/*
 * Handles role management: listing, creating, updating and deleting roles, setting a role's
 * permissions, and building the permission tree for a role's authorization screen. Create, Update,
 * Delete and Auth compare a role's RoleType with the session's UserType, and only roles of a
 * strictly greater type may be changed unless the user name is "admin" or "system". GetAll and
 * GetRoleTypeSelect exempt only "admin". Delete takes every user out of the role through
 * GetUsersInRoleAsync before deleting it. GetPermissions reads GetAllPermissions, keeps the ones
 * the caller holds, and recurses through GetPermissionTree from the "Pages" permission.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using WeOnlineApp.Authorization;
using WeOnlineApp.Authorization.Roles;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using IwbZero.AppServiceBase;
using IwbZero.Authorization.Base.Users;
using IwbZero.Auditing;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.BaseSystem.Roles.Dto;
using WeOnlineApp.BaseSystem.Users.Dto;
using WeOnlineApp.CommonManager;
using WeOnlineApp.CommonManager.States;
using UserManager = WeOnlineApp.Authorization.Users.UserManager;

namespace WeOnlineApp.BaseSystem.Roles
{
    /// <summary>
    /// 角色应用层实现
    /// </summary>
    [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg)]
    [AuditLog("系统角色", "角色")]
    public class RolesAppService : IwbAsyncCrudAppService<Role, RoleDto, int, IwbPagedRequestDto, RoleCreateDto, RoleUpdateDto>, IRolesAppService
    {
        private RoleManager RoleManager { get; }
        /// <summary>
        /// 用户
        /// </summary>
        private IRepository<User, long> UserRepository { get; }
        /// <summary>
        /// 用户关联角色
        /// </summary>
        private IRepository<UserRole, long> UserRoleRepository { get; }

        /// <summary>
        /// 功能权限
        /// </summary>
        private IRepository<SysFunction> FunRepository { get; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="roleManager"></param>
        /// <param name="userManager"></param>
        /// <param name="userRepository"></param>
        /// <param name="userRoleRepository"></param>
        /// <param name="cacheManager"></param>
        /// <param name="funRepository"></param>
        public RolesAppService(IRepository<Role> repository, RoleManager roleManager, UserManager userManager, IRepository<User, long> userRepository, IRepository<UserRole, long> userRoleRepository, ICacheManager cacheManager, IRepository<SysFunction> funRepository) : base(repository, null)
        {
            RoleManager = roleManager;
            // UserManager is used by Delete to take users out of the role, and CacheManager serves
            // the function lookups in the permission tree.
            UserManager = userManager;
            UserRepository = userRepository;
            UserRoleRepository = userRoleRepository;
            FunRepository = funRepository;
            CacheManager = cacheManager;
        }

        /// <summary>
        /// 获取角色类型
        /// </summary>
        /// <returns></returns>
        [DisableAuditing]
        public async Task<List<SelectListItem>> GetRoleTypeSelect()
        {
            var sList = new List<SelectListItem>();
            var states = await StatesManager.GetStateListAsync("SysRole", "RoleType");
            foreach (var st in states)
            {
                // State codes that are not integers cannot be compared with UserType, so they are
                // left out of the list.
                if (!int.TryParse(st.CodeValue, out var value))
                {
                    continue;
                }

                // Unless the user is admin (in any letter case), role types at or below the
                // caller's UserType are hidden. For example, with UserType 2 and codes "1", "2"
                // and "3", only "3" is offered.
                if (value <= AbpSession.UserType && AbpSession?.UserName.ToLower() != "admin")
                {
                    continue;
                }
                sList.Add(new SelectListItem()
                {
                    Text = st.DisplayValue,
                    Value = st.CodeValue
                });
            }

            return sList;
        }

        /// <summary>
        /// 获取角色
        /// </summary>
        /// <param name="roleId"></param>
        [DisableAuditing]
        public async Task<RoleDto> GetRoleByIdAsync(int roleId)
        {
            var role = await RoleManager.GetRoleByIdAsync(roleId);

            return MapToEntityDto(role);
        }
        /// <summary>
        /// 得到角色下的用户
        /// </summary>
        /// <param name="roleName">角色名（或规范化的角色名）</param>
        [DisableAuditing]
        public async Task<List<long>> GetUsersInRoleAsync(string roleName)
        {
            // Matches on either Name or NormalizedName, so callers may pass either form. Each
            // user-role link adds one user id.
            var query = from ur in UserRoleRepository.GetAll()
                        join r in Repository.GetAll() on ur.RoleId equals r.Id
                        where r.Name == roleName || r.NormalizedName == roleName
                        select ur.UserId;
            return await AsyncQueryableExecuter.ToListAsync(query);
        }

        /// <summary>
        /// 获取全部
        /// </summary>
        /// <returns></returns>
        [DisableAuditing]
        [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg_Query)]
        public override async Task<PagedResultDto<RoleDto>> GetAll(IwbPagedRequestDto input)
        {
            var query = CreateFilteredQuery(input);

            // Non-admin callers never see the "admin" role or roles with a RoleType at or below
            // their own. When their AccountType is not 1, they see only roles of their own account
            // type. For example, UserType 2 and AccountType 3 leaves roles of type 3 or more with
            // AccountType 3.
            if (AbpSession.UserName != "admin")
            {
                query = query.Where(a =>
                    a.Name != "admin" && a.RoleType > AbpSession.UserType &&
                    (AbpSession.AccountType == 1 || a.AccountType == AbpSession.AccountType));
            }
            // 计数
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);

            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);

            var entities = await AsyncQueryableExecuter.ToListAsync(query);

            return new PagedResultDto<RoleDto>(
                totalCount,
                entities.Select(MapToEntityDto).ToList()
            );
        }

        protected override IQueryable<Role> ApplySorting(IQueryable<Role> query, IwbPagedRequestDto input)
        {
            // The sorting in input is ignored. Roles are always ordered by DisplayName.
            return query.OrderBy(r => r.DisplayName);
        }

        /// <summary>
        /// 新增角色
        /// </summary>
        /// <param name="input"></param>
        [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg_Create)]
        public override async Task Create(RoleCreateDto input)
        {
            // A caller with UserType 2 cannot create a role of type 1 or 2, but can create one of
            // type 3. The "admin" and "system" users are exempt.
            if (input.RoleType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateRoleType");
            }

            var role = ObjectMapper.Map<Role>(input);
            // The normalized name is set before CreateAsync so that lookups by NormalizedName, as
            // in Delete, can find the role.
            role.SetNormalizedName();

            CheckErrors(await RoleManager.CreateAsync(role));
            // Flushes the unit of work straight after creation, before the method returns.
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// 更新角色
        /// </summary>
        /// <param name="input"></param>
        [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg_Update)]
        public override async Task Update(RoleUpdateDto input)
        {
            var roleType = input.RoleType;
            var role = await RoleManager.GetRoleByIdAsync(input.Id);
            // Both the requested type and the stored type are checked. A caller with UserType 2
            // can neither move a type-3 role down to 2 nor edit a role that is already type 2.
            if ((roleType <= AbpSession.UserType || role.RoleType <= AbpSession.UserType) && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateRoleType");
            }

            // Copies the input onto the loaded entity, so fields left out of the mapping keep
            // their stored values.
            MapToEntity(input, role);

            CheckErrors(await RoleManager.UpdateAsync(role));
        }
        /// <summary>
        /// 删除角色
        /// </summary>
        /// <param name="input"></param>
        [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg_Delete)]
        public override async Task Delete(EntityDto<int> input)
        {
            var role = await RoleManager.GetRoleByIdAsync(input.Id);
            // Static roles cannot be deleted, even by admin.
            if (role.IsStatic)
            {
                ThrowError("CanNotDeleteRole");
            }
            if (role.RoleType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateRoleType");
            }

            //清空角色的用户
            var userIds = await GetUsersInRoleAsync(role.NormalizedName);
            // Users are removed one by one by the normalized role name. If CheckErrors reports a
            // failure, the role itself is not deleted.
            foreach (var userId in userIds)
            {
                CheckErrors(await UserManager.RemoveFromRoleAsync(userId, role.NormalizedName));
            }
            CheckErrors(await RoleManager.DeleteAsync(role));
        }
        /// <summary>
        /// 授权
        /// </summary>
        /// <param name="input"></param>
        [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg_Auth)]
        [AuditLog("角色权限配置", "")]
        public async Task Auth(AuthDto input)
        {
            var role = await RoleManager.GetRoleByIdAsync(input.Id);
            if (role.RoleType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateRoleType");
            }

            // Admin is treated as holding every permission, whatever PermissionChecker reports.
            var isAdmin = AbpSession.UserName == "admin";
            var grantedPermissions = new List<Permission>();
            // For each permission the caller holds, the role gets it only if it is named in input.
            // For each permission the caller lacks, the role keeps its current grant. So a caller
            // can neither add nor remove what they do not hold. For example, a caller holding A
            // but not B, with input [A, B] on a role that lacks B, leaves the role with A only.
            foreach (var p in PermissionManager.GetAllPermissions())
            {
                if (isAdmin || await PermissionChecker.IsGrantedAsync(p.Name))
                {
                    // A null PermissionNames revokes every permission the caller holds from the
                    // role.
                    if (input.PermissionNames != null && input.PermissionNames.Contains(p.Name))
                    {
                        grantedPermissions.Add(p);
                    }
                }
                else if (await RoleManager.IsGrantedAsync(role.Id, p.Name))
                {
                    //当前用户无此权限时保留角色原有授权
                    grantedPermissions.Add(p);
                }
            }

            // Replaces the role's whole grant set with the list built above.
            await RoleManager.SetGrantedPermissionsAsync(role, grantedPermissions);
        }

        [AbpAuthorize(PermissionNames.Pages_SystemMg_RoleMg_Auth)]
        [DisableAuditing]
        public async Task<PermissionAuthDto> GetPermissions(int roleId)
        {
            var permissions = (await GetAllPermissions()).Items;
            var currentPerms = new List<PermissionDto>();
            // currentPerms decides which nodes the tree shows. Admin sees every permission, and
            // others see only the ones they are granted.
            if (AbpSession.UserName == "admin")
            {
                currentPerms.AddRange(permissions);
            }
            else
            {
                foreach (var perm in permissions)
                {
                    if (await PermissionChecker.IsGrantedAsync(perm.Name))
                    {
                        currentPerms.Add(perm);
                    }
                }
            }
            // The tree is rooted at the "Pages" permission. If no such permission exists, an empty
            // model is returned.
            var permission = permissions.FirstOrDefault(a=>a.Name=="Pages");
            
            var model = new PermissionAuthDto();
            if (permission != null)
            {
                // The function record is cached by permission name, and on a miss the SysFunction
                // whose PermissionName matches is loaded.
                var fun = await CacheManager.GetCache(CacheName.FunctionCache).GetAsync(permission.Name, 
                    ()=> FunRepository.FirstOrDefaultAsync(a => a.PermissionName == permission.Name));
                model.Name = permission.Name;
                // IsAuth shows whether the role, not the caller, holds the permission.
                model.IsAuth = await RoleManager.IsGrantedAsync(roleId,permission.Name);
                model.PermDisplayName = fun.FunctionName;
                model.Sort = fun.Sort;
                model.Icon = fun.Icon;
                // Nodes with Depth 0 or 1 start expanded, and deeper nodes start collapsed.
                model.IsOpen = fun.Depth < 2;
                model.Children = await GetPermissionTree(permission.Name, currentPerms, roleId);
            }
            return model;
        }
        /// <summary>
        /// 获取权限行
        /// </summary>
        /// <param name="parentName"></param>
        /// <param name="permissions"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        private async Task<List<PermissionAuthDto>> GetPermissionTree(string parentName, List<PermissionDto> permissions, int roleId)
        { 
            // Children are the permissions whose parent name equals parentName, ordered by the
            // PermissionDto Sort. The recursion stops at permissions that have no children in the
            // filtered list.
            var children = permissions.Where(a=>a.Parent?.Name ==parentName).OrderBy(a=>a.Sort).ToList();

            var list = new List<PermissionAuthDto>();
            if (children.Any())
            {
                foreach (var p in children)
                {
                    // Uses the same cache lookup as the root, keyed by the child's permission
                    // name.
                    var fun = await CacheManager.GetCache(CacheName.FunctionCache).GetAsync(p.Name, 
                        ()=> FunRepository.FirstOrDefaultAsync(a => a.PermissionName == p.Name));
                    var temp = new PermissionAuthDto
                    {
                        Name = p.Name,
                        IsAuth = await RoleManager.IsGrantedAsync(roleId, p.Name),
                        PermDisplayName = fun.FunctionName,
                        Sort = fun.Sort,
                        Icon = fun.Icon,
                        IsOpen = fun.Depth<2,
                        Children = await GetPermissionTree(p.Name, permissions, roleId)
                    };
                    list.Add(temp);
                }
            }

            return list;
        }

        [DisableAuditing]
        private Task<ListResultDto<PermissionDto>> GetAllPermissions()
        {
            // The permission list is read without waiting, and Task.FromResult only fits it to the
            // awaited call in GetPermissions.
            var permissions = PermissionManager.GetAllPermissions();

            return Task.FromResult(new ListResultDto<PermissionDto>(
                ObjectMapper.Map<List<PermissionDto>>(permissions)
            ));
        }
    }
}
