/*
 * Manages User rows, the UserRole rows that link users to roles, and the PermissionSetting rows
 * that grant or deny permissions. Create and update reject a duplicate user name or email and
 * return a failed IdentityResult rather than throwing. Deleting a user removes its link and grant
 * rows before the user. A user's own grant row wins over role rows, both for plain permissions and
 * for data rights named permission@key@operType. SetGrantedPermissionsAsync stores only the
 * differences from what the roles already grant.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.UI;
using IwbZero.Authorization.Base.Permissions;
using Microsoft.AspNet.Identity;
using WeOnlineApp.Authorization.Roles;

namespace WeOnlineApp.Authorization.Users
{
    /// <summary>
    /// Users, their roles (UserRole rows) and their grants (PermissionSetting rows of the user,
    /// which override the grants of the user's roles).
    /// </summary>
    public class UserManager : DomainService
    {
        private readonly IRepository<User, long> _userRepository;
        private readonly IRepository<Role> _roleRepository;
        private readonly IRepository<UserRole, long> _userRoleRepository;
        private readonly IRepository<PermissionSetting, long> _permissionRepository;

        public UserManager(IRepository<User, long> userRepository, IRepository<Role> roleRepository,
            IRepository<UserRole, long> userRoleRepository, IRepository<PermissionSetting, long> permissionRepository)
        {
            _userRepository = userRepository;
            _roleRepository = roleRepository;
            _userRoleRepository = userRoleRepository;
            _permissionRepository = permissionRepository;
        }

        public Task<User> FindByIdAsync(long userId)
        {
            return _userRepository.FirstOrDefaultAsync(userId);
        }

        public async Task<User> GetUserByIdAsync(long userId)
        {
            return await FindByIdAsync(userId) ?? throw new UserFriendlyException($"未查询到编号为【{userId}】的用户！");
        }

        /// <summary>Creates the user; without a password, a user with no hash gets the setting SYSTEMUSERPASSWORD.</summary>
        public async Task<IdentityResult> CreateAsync(User user, string password = null)
        {
            var result = await CheckDuplicateUsernameOrEmailAddressAsync(null, user.UserName, user.EmailAddress);
            if (!result.Succeeded)
            {
                return result;
            }
            // There are three cases. A given password is hashed. With no password and no existing
            // hash, the SYSTEMUSERPASSWORD setting is hashed. With no password but an existing
            // hash, the hash is kept.
            if (!string.IsNullOrEmpty(password) || string.IsNullOrEmpty(user.Password))
            {
                user.Password = new PasswordHasher().HashPassword(
                    string.IsNullOrEmpty(password) ? await SettingManager.GetSettingValueAsync("SYSTEMUSERPASSWORD") : password);
            }
            await _userRepository.InsertAndGetIdAsync(user);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> UpdateAsync(User user)
        {
            var result = await CheckDuplicateUsernameOrEmailAddressAsync(user.Id, user.UserName, user.EmailAddress);
            if (result.Succeeded)
            {
                await _userRepository.UpdateAsync(user);
            }
            return result;
        }

        public async Task<IdentityResult> DeleteAsync(User user)
        {
            // Link rows and grant rows are removed before the user, so none refers to a missing
            // user.
            await _userRoleRepository.DeleteAsync(ur => ur.UserId == user.Id);
            await _permissionRepository.DeleteAsync(p => p.UserId == user.Id);
            await _userRepository.DeleteAsync(user);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> CheckDuplicateUsernameOrEmailAddressAsync(long? expectedUserId, string userName, string emailAddress)
        {
            // expectedUserId is null on create, so any user with the name counts; on update the
            // user's own row is skipped.
            if (await _userRepository.CountAsync(u => u.UserName == userName && u.Id != expectedUserId) > 0)
            {
                return IdentityResult.Failed($"用户名【{userName}】已被使用！");
            }
            // An empty email skips the check, so any number of users may have no email.
            if (!string.IsNullOrEmpty(emailAddress) &&
                await _userRepository.CountAsync(u => u.EmailAddress == emailAddress && u.Id != expectedUserId) > 0)
            {
                return IdentityResult.Failed($"邮箱【{emailAddress}】已被使用！");
            }
            return IdentityResult.Success;
        }

        /// <summary>Undoes the lock that repeated failed logins set.</summary>
        public async Task UnLockUserLogin(User user)
        {
            user.AccessFailedCount = 0;
            user.LockoutEndDateUtc = null;
            await _userRepository.UpdateAsync(user);
        }

        #region roles

        /// <summary>Names of the user's roles.</summary>
        public async Task<IList<string>> GetRolesAsync(long userId)
        {
            var roleIds = await GetRoleIdsAsync(userId);
            // Role ids come from the link rows first, and then the roles are loaded to read their
            // names.
            return (await _roleRepository.GetAllListAsync(r => roleIds.Contains(r.Id))).Select(r => r.Name).ToList();
        }

        public async Task<IdentityResult> AddToRoleAsync(long userId, string roleName)
        {
            var user = await GetUserByIdAsync(userId);
            var role = await FindRoleAsync(roleName);
            if (role == null)
            {
                return IdentityResult.Failed($"角色【{roleName}】不存在！");
            }
            // Adding a role the user already has does nothing and still succeeds.
            if (await _userRoleRepository.CountAsync(ur => ur.UserId == userId && ur.RoleId == role.Id) == 0)
            {
                await _userRoleRepository.InsertAsync(new UserRole { TenantId = user.TenantId, UserId = userId, RoleId = role.Id });
            }
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> RemoveFromRoleAsync(long userId, string roleName)
        {
            // An unknown role name is not an error; nothing is removed.
            var role = await FindRoleAsync(roleName);
            if (role != null)
            {
                await _userRoleRepository.DeleteAsync(ur => ur.UserId == userId && ur.RoleId == role.Id);
            }
            return IdentityResult.Success;
        }

        /// <summary>Makes the user's roles exactly the named ones.</summary>
        public async Task<IdentityResult> SetRoles(User user, string[] roleNames)
        {
            // Roles not in the list are removed first, and then each listed role is added. The
            // first unknown name stops the loop and returns its failure, leaving the removals and
            // earlier additions in place.
            foreach (var current in await GetRolesAsync(user.Id))
            {
                if (!roleNames.Contains(current))
                {
                    await RemoveFromRoleAsync(user.Id, current);
                }
            }
            foreach (var roleName in roleNames)
            {
                var result = await AddToRoleAsync(user.Id, roleName);
                if (!result.Succeeded)
                {
                    return result;
                }
            }
            return IdentityResult.Success;
        }

        private Task<Role> FindRoleAsync(string roleName)
        {
            // Matches the stored name exactly, or ignores case by comparing the normalized name.
            var normalized = roleName?.ToUpperInvariant();
            return _roleRepository.FirstOrDefaultAsync(r => r.Name == roleName || r.NormalizedName == normalized);
        }

        private async Task<List<int>> GetRoleIdsAsync(long userId)
        {
            return (await _userRoleRepository.GetAllListAsync(ur => ur.UserId == userId)).Select(ur => ur.RoleId).ToList();
        }

        #endregion

        #region grants

        /// <summary>A grant row of the user decides; without one, a grant of any of the user's roles.</summary>
        public async Task<bool> IsGrantedAsync(long userId, string permissionName)
        {
            // A user row decides even when it denies, so it can take away a permission that the
            // roles grant.
            var own = await _permissionRepository.FirstOrDefaultAsync(p => p.UserId == userId && p.Name == permissionName);
            if (own != null)
            {
                return own.IsGranted;
            }
            var roleIds = await GetRoleIdsAsync(userId);
            // Without a user row, any granted row of any of the user's roles grants the
            // permission.
            return await _permissionRepository.CountAsync(p => p.RoleId != null && roleIds.Contains(p.RoleId.Value) &&
                                                               p.Name == permissionName && p.IsGranted) > 0;
        }

        /// <summary>
        /// Data right on one category (key) for one operation (3 update, 4 delete, 5 query): the grant
        /// named "permission@key@operType"; without such a grant, <paramref name="defaultGranted"/>.
        /// </summary>
        public async Task<bool> IsGrantedAsync(long userId, string key, int operType, string permissionName, bool defaultGranted)
        {
            // Example: permission "P", key "K" and operType 5 give the name "P@K@5".
            var name = $"{permissionName}@{key}@{operType}";
            var roleIds = await GetRoleIdsAsync(userId);
            var settings = await _permissionRepository.GetAllListAsync(p => p.Name == name &&
                (p.UserId == userId || (p.RoleId != null && roleIds.Contains(p.RoleId.Value))));
            // defaultGranted applies only when neither the user nor any of the user's roles has a
            // row for the name.
            if (!settings.Any())
            {
                return defaultGranted;
            }
            var own = settings.FirstOrDefault(p => p.UserId == userId);
            // A user row wins; otherwise one granted role row is enough.
            return own?.IsGranted ?? settings.Any(p => p.IsGranted);
        }

        /// <summary>Makes the user's effective grants exactly the given permissions.</summary>
        public async Task SetGrantedPermissionsAsync(User user, IEnumerable<Permission> permissions)
        {
            var granted = permissions.Select(p => p.Name).ToList();
            // Old user rows are dropped so that the stored rows describe only the new list.
            await _permissionRepository.DeleteAsync(p => p.UserId == user.Id);
            var roleIds = await GetRoleIdsAsync(user.Id);
            var byRoles = (await _permissionRepository.GetAllListAsync(p => p.RoleId != null && roleIds.Contains(p.RoleId.Value) && p.IsGranted))
                .Select(p => p.Name).ToList();
            // Only the differences from the role grants are stored. Example: requesting {A, B}
            // while the roles grant {B, C} stores A as granted and C as denied. B needs no row
            // because a role already grants it.
            foreach (var name in granted.Except(byRoles).Union(byRoles.Except(granted)))
            {
                await _permissionRepository.InsertAsync(new PermissionSetting
                {
                    TenantId = user.TenantId, UserId = user.Id, Name = name, IsGranted = granted.Contains(name)
                });
            }
        }

        #endregion
    }
}
