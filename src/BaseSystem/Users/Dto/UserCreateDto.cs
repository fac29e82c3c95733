using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using WeOnlineApp.Authorization.Users;

namespace WeOnlineApp.BaseSystem.Users.Dto
{
    /// <summary>
    /// The user name is issued by Create and the password comes from setting SYSTEMUSERPASSWORD.
    /// </summary>
    [AutoMapTo(typeof(User))]
    public class UserCreateDto
    {
        [StringLength(64)]
        public string Name { get; set; }

        [StringLength(64)]
        public string Surname { get; set; }

        [StringLength(256)]
        public string EmailAddress { get; set; }

        public int? UserType { get; set; }

        /// <summary>
        /// 账户类型：1 =&gt; S…，2 =&gt; G…
        /// </summary>
        public int? AccountType { get; set; }

        public string AccountNo { get; set; }

        /// <summary>
        /// 角色名，以逗号分隔
        /// </summary>
        public string RoleNames { get; set; }
    }
}
