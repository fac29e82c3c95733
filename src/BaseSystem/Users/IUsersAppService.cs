using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using IwbZero.AppServiceBase;
using WeOnlineApp.BaseSystem.Users.Dto;

namespace WeOnlineApp.BaseSystem.Users
{
    /// <summary>
    /// 用户实体服务
    /// </summary>
    public interface IUsersAppService : IIwbZeroAsyncCrudAppService<UserDto, long, IwbPagedRequestDto, UserCreateDto, UserUpdateDto>
    {
        /// <summary>
        /// 修改语言
        /// </summary>
        /// <returns></returns>
        Task ChangeLanguage(ChangeUserLanguageDto input);

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <returns></returns>
        Task<bool> ChangePassword(ChangePasswordDto input);

        /// <summary>
        /// 解锁用户
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task ResetLock(EntityDto<long> input);

        /// <summary>
        /// 重置登录密码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task ResetPassword(EntityDto<long> input);
        /// <summary>
        /// 权限授权
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task Auth(AuthDto input);

        /// <summary>
        /// 得到角色列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<string[]> GetUserRoles(long userId);

        /// <summary>
        /// 得到权限列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<PermissionAuthDto> GetPermissions(long userId);
    }
}
