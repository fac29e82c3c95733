/*
 * Manages Role rows and the PermissionSetting rows that carry their grants. Create and update
 * first check that neither the name nor the display name is used by another role, and they return
 * a failed IdentityResult instead of throwing. Deleting a role removes its grant rows first.
 * Grants are replaced wholesale: SetGrantedPermissionsAsync deletes the role's rows and inserts
 * one granted row per distinct name, which IsGrantedAsync then counts.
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

namespace WeOnlineApp.Authorization.Roles
{
    /// <summary>Roles and their grants (PermissionSetting rows with the role's id).</summary>
    public class RoleManager : DomainService
    {
        private readonly IRepository<Role> _roleRepository;
        private readonly IRepository<PermissionSetting, long> _permissionRepository;
        private readonly IPermissionManager _permissionManager;

        public RoleManager(IRepository<Role> roleRepository, IRepository<PermissionSetting, long> permissionRepository,
            IPermissionManager permissionManager)
        {
            _roleRepository = roleRepository;
            _permissionRepository = permissionRepository;
            _permissionManager = permissionManager;
        }

        public IQueryable<Role> Roles => _roleRepository.GetAll();

        public Task<Role> FindByIdAsync(int roleId)
        {
            return _roleRepository.FirstOrDefaultAsync(roleId);
        }

        public async Task<Role> GetRoleByIdAsync(int roleId)
        {
            // Unlike FindByIdAsync, a missing role becomes a UserFriendlyException with a message
            // for the user instead of null.
            return await FindByIdAsync(roleId) ?? throw new UserFriendlyException($"未查询到编号为【{roleId}】的角色！");
        }

        public async Task<IdentityResult> CreateAsync(Role role)
        {
            var result = await CheckDuplicateRoleNameAsync(null, role.Name, role.DisplayName);
            if (result.Succeeded)
            {
                await _roleRepository.InsertAndGetIdAsync(role);
            }
            return result;
        }

        public async Task<IdentityResult> UpdateAsync(Role role)
        {
            var result = await CheckDuplicateRoleNameAsync(role.Id, role.Name, role.DisplayName);
            if (result.Succeeded)
            {
                role.SetNormalizedName();
                await _roleRepository.UpdateAsync(role);
            }
            return result;
        }

        public async Task<IdentityResult> DeleteAsync(Role role)
        {
            // Grant rows go first so none is left pointing at the deleted role.
            await _permissionRepository.DeleteAsync(p => p.RoleId == role.Id);
            await _roleRepository.DeleteAsync(role);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> CheckDuplicateRoleNameAsync(int? expectedRoleId, string name, string displayName)
        {
            // On create expectedRoleId is null, so r.Id != expectedRoleId holds for every row and
            // any role with the name counts. On update the role's own row is excluded, so keeping
            // its current name passes.
            if (await _roleRepository.CountAsync(r => r.Name == name && r.Id != expectedRoleId) > 0)
            {
                return IdentityResult.Failed($"角色名【{name}】已被使用！");
            }
            if (await _roleRepository.CountAsync(r => r.DisplayName == displayName && r.Id != expectedRoleId) > 0)
            {
                return IdentityResult.Failed($"角色显示名【{displayName}】已被使用！");
            }
            return IdentityResult.Success;
        }

        /// <summary>Creates the given static roles in the tenant.</summary>
        public async Task<IdentityResult> CreateStaticRoles(int tenantId, IEnumerable<Role> roles)
        {
            // Roles are created one by one. The first failure is returned at once, and the roles
            // already inserted stay.
            foreach (var role in roles)
            {
                role.TenantId = tenantId;
                role.IsStatic = true;
                var result = await CreateAsync(role);
                if (!result.Succeeded)
                {
                    return result;
                }
            }
            return IdentityResult.Success;
        }

        public async Task<bool> IsGrantedAsync(int roleId, string permissionName)
        {
            // Only rows with IsGranted count, so a row stored as not granted has the same effect
            // as no row.
            return await _permissionRepository.CountAsync(p => p.RoleId == roleId && p.Name == permissionName && p.IsGranted) > 0;
        }

        /// <summary>Makes the role's grants exactly the given permissions.</summary>
        public async Task SetGrantedPermissionsAsync(Role role, IEnumerable<Permission> permissions)
        {
            // Old rows are deleted first so the stored grants match the list exactly; Distinct
            // keeps a name listed twice from producing two rows.
            await _permissionRepository.DeleteAsync(p => p.RoleId == role.Id);
            foreach (var name in permissions.Select(p => p.Name).Distinct())
            {
                await _permissionRepository.InsertAsync(new PermissionSetting
                {
                    TenantId = role.TenantId, RoleId = role.Id, Name = name, IsGranted = true
                });
            }
        }

        public Task GrantAllPermissionsAsync(Role role)
        {
            // Grants every permission the permission manager knows, replacing any earlier grants
            // of the role.
            return SetGrantedPermissionsAsync(role, _permissionManager.GetAllPermissions());
        }
    }
}
