/*
 * Update input for a user, mapped onto User, where the long Id from EntityDto<long> picks the
 * user. No field is required; only string lengths are checked. Like UserCreateDto it has no user
 * name, so this input cannot rename a user.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using WeOnlineApp.Authorization.Users;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    [AutoMapTo(typeof(User))]
    public class UserUpdateDto : EntityDto<long>
    {
        [StringLength(64)]
        public string Name { get; set; }

        [StringLength(64)]
        public string Surname { get; set; }

        [StringLength(256)]
        public string EmailAddress { get; set; }

        public int? UserType { get; set; }

        /// <summary>
        /// Must equal the stored account type; Update refuses a change.
        /// </summary>
        public int? AccountType { get; set; }

        public string AccountNo { get; set; }

        /// <summary>
        /// 角色名，以逗号分隔
        /// </summary>
        public string RoleNames { get; set; }
    }
}
