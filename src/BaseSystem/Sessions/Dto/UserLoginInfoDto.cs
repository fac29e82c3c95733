/*
 * Describes the signed-in user, either mapped by AutoMapper from a User entity or built from the
 * session by the GetCurrentUser extension. The extension does no lookup of its own: it copies
 * values the session already exposes into a new DTO.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using IwbZero.Runtime.Session;
using System.Collections.Generic;
using WeOnlineApp.Authorization.Users;

namespace WeOnlineApp.BaseSystem.Sessions.Dto
{
    [AutoMapFrom(typeof(User))]
    public class UserLoginInfoDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }




        /// <summary>
        /// 头像图片存储地址
        /// </summary>
        public string AvatarImagePath { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        public int? AccountType { get; set; }
        /// <summary>
        /// 关联主体编码  (资料库：也直接存放人员编码)
        /// </summary>
        public string AccountNo { get; set; }
        /// <summary>
        /// 用户类型
        /// </summary>
        public int? UserType { get; set; }


        /// <summary>
        /// 用户拥有的角色名
        /// </summary>
        public List<string> UserRoles { get; set; }

        /// <summary>
        /// 用户拥有的角色Id
        /// </summary>
        public List<string> UserRoleIds { get; set; }
    }

    public static class UserLoginInfoDtoExtensions
    {
        public static UserLoginInfoDto GetCurrentUser(this IIwbSession abpSession)
        {
            // A session with no user id yields null rather than an empty DTO, so callers must
            // check for null.
            if (!abpSession.UserId.HasValue)
            {
                return null;
            }

            // Name takes the session's RealName. Surname and Id are not set here, so Surname stays
            // null and Id stays at its default of 0.
            return new UserLoginInfoDto
            {
                Name = abpSession.RealName,
                UserName = abpSession.UserName,
                EmailAddress = abpSession.EmailAddress,

                AvatarImagePath = abpSession.AvatarImagePath,
                UserType=abpSession.UserType,
                AccountType=abpSession.AccountType,
                AccountNo=abpSession.AccountNo,

                UserRoles=abpSession.UserRoles,
                UserRoleIds=abpSession.UserRoleIds
            };
        }
    }
}
