/*
 * Read-only view of a user, filled from User with a long Id. Only AutoMapFrom is declared.
 * Creation and updates go through UserCreateDto and UserUpdateDto, which take the roles as one
 * comma-separated RoleNames string instead of this array.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.Authorization.Users;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    [AutoMapFrom(typeof(User))]
    public class UserDto : EntityDto<long>
    {
        public string UserName { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// 头像图片存储地址
        /// </summary>
        public string AvatarImagePath { get; set; }

        /// <summary>
        /// 用户类型
        /// </summary>
        public int? UserType { get; set; }

        /// <summary>
        /// 账户类型
        /// </summary>
        public int? AccountType { get; set; }

        /// <summary>
        /// 关联主体编码
        /// </summary>
        public string AccountNo { get; set; }

        /// <summary>
        /// 角色
        /// </summary>
        public string[] Roles { get; set; }
    }
}
