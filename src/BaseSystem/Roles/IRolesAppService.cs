using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.BaseSystem.Roles.Dto;
using WeOnlineApp.BaseSystem.Users.Dto;
using System.Web.Mvc;

namespace WeOnlineApp.BaseSystem.Roles
{
    /// <summary>
    /// 角色实体服务
    /// </summary>
    public interface IRolesAppService : IIwbZeroAsyncCrudAppService<RoleDto, int, IwbPagedRequestDto, RoleCreateDto, RoleUpdateDto>
    {
        /// <summary>
        /// 根据ID获取角色实体
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        Task<RoleDto> GetRoleByIdAsync(int roleId);
        
        /// <summary>
        /// 获取角色类型SelectList
        /// </summary>
        /// <returns></returns>
        Task<List<SelectListItem>> GetRoleTypeSelect();

        /// <summary>
        /// 得到用户列表
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        Task<List<long>> GetUsersInRoleAsync(string roleName);

        /// <summary>
        /// 权限授权
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Auth(AuthDto input);

        /// <summary>
        /// 得到权限列表
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        Task<PermissionAuthDto> GetPermissions(int roleId);
    }
}
