/*
 * Manages system users: paging through them, creating, updating and deleting them, resetting
 * passwords and login locks, and assigning per-user permissions. Most changes compare the target's
 * UserType with the session's UserType, so a caller can only act on users whose type number is
 * strictly greater than their own; sessions named "admin", and in most methods "system", are
 * exempt. Permission editing works on a tree rooted at "Pages". Each node gets its function data
 * from the FunctionCache, which falls back to the SysFunction repository. Update and Delete keep
 * the user's "UserInfoCache" entry in step with the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Abp.Auditing;
using Abp.Authorization;
using Abp.Domain.Entities;
using Abp.Linq.Extensions;
using Abp.Localization;
using Abp.Runtime.Session;
using Microsoft.AspNet.Identity;
using WeOnlineApp.Authorization;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.BaseInfo;
using WeOnlineApp.BaseSystem.Roles.Dto;
using WeOnlineApp.BaseSystem.Users.Dto;
using WeOnlineApp.BaseSystem.Users;
using IwbZero.Authorization.Base.Users;
using WeOnlineApp.CommonManager.States;
using System.Web.WebPages;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using IwbZero.Auditing;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using IwbZero.Authorization.Base.SystemInfo;

namespace WeOnlineApp.BaseSystem.Users
{

    [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg)]
    [AuditLog("系统用户", "用户")]
    public class UsersAppService : IwbAsyncCrudAppService<User, UserDto,
        long, IwbPagedRequestDto, UserCreateDto, UserUpdateDto>, IUsersAppService
    {
        /// <summary>
        /// Fallback source for function display data when the function cache has no entry for a
        /// permission name.
        /// </summary>
        private IRepository<SysFunction> FunRepository { get; }
        /// <summary>
        /// Used only by ChangePassword, to check the current password.
        /// </summary>
        private LogInManager LogInManager { get; }
        public UsersAppService(
            IRepository<User, long> repository,
            UserManager userManager, ICacheManager cacheManager, LogInManager logInManager,
            IRepository<SysFunction> funRepository)
            : base(repository)
        {
            // The base constructor only takes the repository, so the managers it exposes are
            // assigned here.
            UserManager = userManager;
            LogInManager = logInManager;
            FunRepository = funRepository;
            CacheManager = cacheManager;
        }

        protected override string KeyExistMessage => string.Format(L("KeyExistMessageFormatter"), L("user"));

        protected override string KeyNotExistMessage => string.Format(L("KeyNotExistMessageFormatter"), L("user"));

        [DisableAuditing]
        public List<SelectListItem> GetUserTypeSelect()
        {
            var typeList = new List<SelectListItem>();
            var stateList =
                StatesManagerEx.GetStateList(StatesManager, "UserRole", "UserRoleType");
            // Only states whose CodeValue parses as an int are offered. A type is listed when its
            // number is strictly greater than the caller's UserType. For example, a caller of type
            // 2 sees types 3 and up, while the "admin" user sees every type.
            foreach (var state in stateList)
            {
                if (int.TryParse(state.CodeValue, out var type))
                {
                    if (!(type <= AbpSession.UserType) || AbpSession.UserName == "admin")
                    {
                        typeList.Add(new SelectListItem()
                        {
                            Text = state.DisplayValue,
                            Value = state.CodeValue
                        });
                    }
                }
            }

            return typeList;
        }
        [DisableAuditing]

        public async Task<string[]> GetUserRoles(long userId)
        {
            return (await UserManager.GetRolesAsync(userId)).ToArray();
        }
        [AbpAuthorize()]
        [AuditLog("修改密码", "")]

        public async Task<bool> ChangePassword(ChangePasswordDto input)
        {
            // Without a session user id there is no account whose password can be checked.
            if (!AbpSession.UserId.HasValue)
            {
                ThrowError("UserSessionTimeout");
            }

            var user = await UserManager.GetUserByIdAsync(AbpSession.UserId.GetValueOrDefault());
            // The current password is checked by running a full login with it, and any result
            // other than Success rejects the change.
            if ((await LogInManager.LoginAsync(user.UserName, input.CurrentPassword)).Result != IwbLoginResultType.Success)
            {
                ThrowError("PasswordError");
            }

            // The hash is written straight through the repository rather than through UserManager.
            user.Password = new PasswordHasher().HashPassword(input.NewPassword);
            await Repository.UpdateAsync(user);
            return true;
        }

        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_ResetPassword)]
        [AuditLog("重置密码", "")]
        public async Task ResetPassword(EntityDto<long> input)
        {
            var user = await UserManager.GetUserByIdAsync(input.Id);
            if (user == null)
            {
                // For an unknown id the error goes through CheckErrors, and the early return
                // ensures nothing is updated.
                CheckErrors(NotExistMessage);
                return;
            }

            // The target must have a higher type number than the caller unless the session user is
            // "admin" or "system". For example, a type 2 caller can reset a type 3 user but not a
            // type 2 or type 1 user.
            if (user.UserType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateUser");
            }

            // Resets to the value of the "SYSTEMUSERPASSWORD" setting, the same password Create
            // assigns to new users.
            var pwd = await SettingManager.GetSettingValueAsync("SYSTEMUSERPASSWORD");

            user.Password = new PasswordHasher().HashPassword(pwd);
            await Repository.UpdateAsync(user);
        }

        /// <summary>
        /// 解除账户锁定
        /// </summary>
        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_ResetLock)]

        [AuditLog("解除登陆锁定", "")]

        public async Task ResetLock(EntityDto<long> input)
        {
            var user = await UserManager.GetUserByIdAsync(input.Id);
            if (user == null)
            {
                CheckErrors(NotExistMessage);
                return;
            }

            // Same hierarchy rule as ResetPassword.
            if (user.UserType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateUser");
            }

            await UserManager.UnLockUserLogin(user);
        }

        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_Auth)]

        [AuditLog("用户权限配置", "")]

        public async Task Auth(AuthDto input)
        {
            var user = await UserManager.GetUserByIdAsync(input.Id);
            // The account named "admin" can never have its permissions edited, not even by the
            // admin session.
            if (user.UserName == "admin")
            {
                ThrowError("CanNotUpdateAdminPermission");
            }

            if (user.UserType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateUser");
            }

            // For each permission the caller holds (every permission when the caller is "admin"),
            // the target gets it only if it is listed in input.PermissionNames. For permissions
            // the caller lacks, the target keeps what it already had. For example, a caller holds
            // A but not B, the target had B, and the input lists only A: the target ends with A
            // and B.
            var isAdmin = AbpSession.UserName == "admin";
            var grantedPermissions = new List<Abp.Authorization.Permission>();
            foreach (var p in PermissionManager.GetAllPermissions())
            {
                if (isAdmin || await PermissionChecker.IsGrantedAsync(p.Name))
                {
                    // A null PermissionNames revokes every permission the caller controls from the
                    // target.
                    if (input.PermissionNames != null && input.PermissionNames.Contains(p.Name))
                    {
                        grantedPermissions.Add(p);
                    }
                }
                else if (await UserManager.IsGrantedAsync(user.Id, p.Name))
                {
                    //当前用户无此权限时保留用户原有授权
                    grantedPermissions.Add(p);
                }
            }

            // The built list replaces the target's grants as a whole, so anything not added above
            // is removed.
            await UserManager.SetGrantedPermissionsAsync(user, grantedPermissions);
        }

        [DisableAuditing]
        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_Auth)]
        public async Task<PermissionAuthDto> GetPermissions(long userId)
        {
            var permissions = (await GetAllPermissions()).Items;
            var currentPerms = new List<PermissionDto>();
            // A non-admin caller only sees the permissions they hold, which matches what Auth lets
            // them grant.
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

            // The tree is rooted at the "Pages" permission. If it is not defined, an empty
            // PermissionAuthDto is returned.
            var permission = permissions.FirstOrDefault(a => a.Name == "Pages");

            var model = new PermissionAuthDto();
            if (permission != null)
            {
                // The cache is keyed by permission name. On a miss it loads the SysFunction whose
                // PermissionName matches.
                var fun = await CacheManager.GetCache(CacheName.FunctionCache)
                    .GetAsync(permission.Name, () => FunRepository.FirstOrDefaultAsync(a => a.PermissionName == permission.Name));
                model.Name = permission.Name;
                // IsAuth reflects the target user's grant, not the caller's.
                model.IsAuth = await UserManager.IsGrantedAsync(userId, permission.Name);
                model.PermDisplayName = fun.FunctionName;
                model.Sort = fun.Sort;
                model.Icon = fun.Icon;
                // Nodes with depth 0 or 1 start expanded.
                model.IsOpen = fun.Depth < 2;
                model.Children = await GetPermissionTree(permission.Name, currentPerms, userId);
            }
            return model;
        }

        private async Task<List<PermissionAuthDto>> GetPermissionTree(string parentName, List<PermissionDto> permissions,
            long userId)
        {
            // Recursive step: the children are entries whose Parent name equals parentName,
            // ordered by Sort. Recursion stops when none are found. Because only the caller's
            // permissions are passed in, a permission the caller lacks hides its whole subtree,
            // even descendants the caller holds.
            var childs = permissions.Where(a => a.Parent?.Name == parentName).OrderBy(a => a.Sort).ToList();
            var model = new List<PermissionAuthDto>();
            if (childs.Any())
            {
                foreach (var p in childs)
                {
                    var fun = await CacheManager.GetCache(CacheName.FunctionCache)
                        .GetAsync(p.Name, () => FunRepository.FirstOrDefaultAsync(a => a.PermissionName == p.Name));

                    var item = new PermissionAuthDto
                    {
                        Name = p.Name,
                        IsAuth = await UserManager.IsGrantedAsync(userId, p.Name),
                        PermDisplayName = fun.FunctionName,
                        Sort = fun.Sort,
                        Icon = fun.Icon,
                        IsOpen = fun.Depth < 2,
                        Children = await GetPermissionTree(p.Name, permissions, userId)
                    };
                    model.Add(item);
                }
            }

            return model;
        }

        [DisableAuditing]
        private Task<ListResultDto<PermissionDto>> GetAllPermissions()
        {
            // Maps every defined permission to a DTO and wraps the result in an already completed
            // Task.
            var permissions = PermissionManager.GetAllPermissions();
            return
                Task.FromResult(new ListResultDto<PermissionDto>(
                    ObjectMapper.Map<List<PermissionDto>>(permissions)));
        }

        public async Task<UserDto> GetUser(EntityDto<long> input)
        {
            var user = await GetEntityById(input.Id);

            // MapToEntityDto fills Roles with role ids. Setting Roles afterwards replaces them
            // with role names for this single-user view.
            var roleNames = await UserManager.GetRolesAsync(user.Id);
            var model = MapToEntityDto(user);
            model.Roles = roleNames.ToArray();
            return model;
        }

        [DisableAuditing]
        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_Query)]
        public override async Task<PagedResultDto<UserDto>> GetAll(IwbPagedRequestDto input)
        {
            var query = CreateFilteredQuery(input);
            // Non-admin callers see only users other than "admin" with a higher type number. When
            // the caller's AccountType is not 1, they also see only users of their own
            // AccountType. For example, a type 2 caller with AccountType 2 sees type 3+ users with
            // AccountType 2.
            if (AbpSession.UserName != "admin")
            {
                query = query.Where(a => a.UserName != "admin" &&
                                         a.UserType > AbpSession.UserType &&
                                         (AbpSession.AccountType == 1 || a.AccountType == AbpSession.AccountType));
            }

            // Counted before sorting and paging, so the total covers the whole filtered set rather
            // than just one page.
            var totalCount = await AsyncQueryableExecuter.CountAsync(query);
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);
            var entities = await AsyncQueryableExecuter.ToListAsync(query);

            return new PagedResultDto<UserDto>(
                totalCount,
                entities.Select(MapToEntityDto).ToList()
            );
        }

        protected override IQueryable<User> ApplySorting(IQueryable<User> query, IwbPagedRequestDto input)
        {
            return base.ApplySorting(query, input);
        }

        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_Create)]
        public override async Task Create(UserCreateDto input)
        {
            // A new user's type must exceed the caller's own unless the session user is "admin" or
            // "system".
            if (input.UserType <= AbpSession.UserType && AbpSession.UserName != "admin" &&
                AbpSession.UserName != "system")
            {
                ThrowError("NoPermissionUpdateUserType");
            }

            var user = ObjectMapper.Map<User>(input);
            // The user name is generated from the account type rather than taken from the input.
            user.UserName = await BindAccount(input.AccountType, input.AccountNo);
            user.TenantId = AbpSession.TenantId;
            user.IsEmailConfirmed = true;
            var pwd = await SettingManager.GetSettingValueAsync("SYSTEMUSERPASSWORD");
            // The account is created with the default password from the "SYSTEMUSERPASSWORD"
            // setting. Any failure result is raised by CheckErrors.
            CheckErrors(await UserManager.CreateAsync(user, pwd));
            if (!input.RoleNames.IsEmpty())
            {
                // RoleNames is comma separated and empty entries are dropped, so "Admin,,User"
                // yields two roles.
                var roles = input.RoleNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (roles.Any())
                {
                    CheckErrors(await UserManager.SetRoles(user, roles));
                }
            }

            await CurrentUnitOfWork.SaveChangesAsync(); //To get new user's id.
        }
        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_Update)]

        public override async Task Update(UserUpdateDto input)
        {
            // For other callers, both the stored type and the requested new type must exceed the
            // caller's. If the user is not found, the lifted comparison with null is false, so the
            // first check does not throw.
            if (AbpSession.UserName != "admin" && AbpSession.UserName != "system")
            {
                var user = await GetEntityById(input.Id);
                if (user?.UserType <= AbpSession.UserType)
                {
                    ThrowError("NoPermissionUpdateUser");
                }

                if (input.UserType <= AbpSession.UserType)
                {
                    ThrowError("NoPermissionUpdateUserType");
                }
            }
            var userEntity = await UserManager.GetUserByIdAsync(input.Id);
            // AccountType is fixed after creation, because BindAccount built the user name from
            // it.
            if (input.AccountType != userEntity.AccountType)
            {
                ThrowError("CanNotUpdateAccountType");
            }
            MapToEntity(input, userEntity);
            CheckErrors(await UserManager.UpdateAsync(userEntity));
            // An empty RoleNames leaves the user's current roles unchanged.
            if (!input.RoleNames.IsEmpty())
            {
                CheckErrors(await UserManager.SetRoles(userEntity, input.RoleNames.Split(new[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries)));
            }

            // The cache entry keyed by the id string is refreshed with the row read back from the
            // repository.
            await CacheManager.GetCache("UserInfoCache").SetAsync(input.Id.ToString(),
                Repository.FirstOrDefault(input.Id));
        }
        [AbpAuthorize(PermissionNames.Pages_SystemMg_UserMg_Delete)]

        public override async Task Delete(EntityDto<long> input)
        {
            var user = await UserManager.GetUserByIdAsync(input.Id);
            // "admin" and "system" can never be deleted. Unlike the other methods, there is no
            // session-name exemption here, so even the admin session needs the target's type
            // number to exceed its own.
            if (user.UserName == "admin" || user.UserName == "system" ||
                user.UserType <= AbpSession.UserType)
                ThrowError("CanNotDeleteUser");
            await UserManager.DeleteAsync(user);
            // Drops the cached user info so a later read does not return the deleted user.
            await CacheManager.GetCache("UserInfoCache").RemoveAsync(input.Id.ToString());
        }

        /// <summary>
        /// Account type 1 gives "S" plus a value from AppGuidManager's S source, and type 2 gives
        /// "G" plus one from the G source. Any other value, including null, raises InvalidUserType.
        /// CheckGuid checks each value before it is used.
        /// </summary>
        private async Task<string> BindAccount(int? accountType, string accountNo)
        {
            var userName = "";
            if (accountType == 1)
            {
                var s = await AppGuidManager.GetGuidFromFileAsync(AppGuidType.S);
                CheckGuid(s);
                userName = "S" + s;
            }
            else if (accountType == 2)
            {
                var s = await AppGuidManager.GetGuidFromFileAsync(AppGuidType.G);
                CheckGuid(s);

                userName = "G" + s;
            }
            else
            {
                ThrowError("InvalidUserType");
            }

            return userName;
        }

        public async Task ChangeLanguage(ChangeUserLanguageDto input)
        {
            // Stores the language as a per-user setting for the session user.
            await SettingManager.ChangeSettingForUserAsync(AbpSession.ToUserIdentifier(),
                LocalizationSettingNames.DefaultLanguage, input.LanguageName);
        }

        protected override User MapToEntity(UserCreateDto createInput)
        {
            var user = ObjectMapper.Map<User>(createInput);
            // Normalized names are set after mapping so they follow the mapped values.
            user.SetNormalizedNames();
            return user;
        }

        protected override void MapToEntity(UserUpdateDto input, User user)
        {
            ObjectMapper.Map(input, user);
            user.SetNormalizedNames();
        }

        protected override UserDto MapToEntityDto(User user)
        {
            var userDto = base.MapToEntityDto(user);

            // Roles are filled only when the navigation collection is loaded and non-empty, and
            // they hold role ids as strings, not names.
            if (user.Roles != null && user.Roles.Any())
            {
                userDto.Roles = user.Roles.Select(a => a.RoleId.ToString()).ToArray();
            }

            return userDto;
        }
    }
}
