/*
 * User entity scoped to a tenant, holding the login names, the password hash and the type and
 * account fields used by the management code. It also holds the failure counter and lockout end
 * that LogInManager maintains. CreateTenantAdminUser builds a tenant's first administrator with
 * its password already hashed and its names normalized.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Microsoft.AspNet.Identity;

namespace WeOnlineApp.Authorization.Users
{
    public class User : AuditedEntity<long>, IMayHaveTenant, IPassivable
    {
        public const string AdminUserName = "admin";
        /// <summary>
        /// Plain text hashed into the admin that CreateTenantAdminUser builds, so each tenant's
        /// admin starts with this password.
        /// </summary>
        public const string DefaultPassword = "123qwe";

        public int? TenantId { get; set; }

        public string UserName { get; set; }

        public string NormalizedUserName { get; set; }

        /// <summary>Real name.</summary>
        public string Name { get; set; }

        public string Surname { get; set; }

        public string EmailAddress { get; set; }

        public string NormalizedEmailAddress { get; set; }

        /// <summary>Password hash.</summary>
        public string Password { get; set; }

        public string AvatarImagePath { get; set; }

        public string ImagePath { get; set; }

        /// <summary>0 = administrator; a user manages only users and roles of a higher type.</summary>
        public int? UserType { get; set; }

        /// <summary>1 = S account (sees all account types), 2 = G account.</summary>
        public int? AccountType { get; set; }

        public string AccountNo { get; set; }

        /// <summary>
        /// New users are active unless set otherwise; LogInManager refuses inactive users.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public bool IsEmailConfirmed { get; set; }

        /// <summary>
        /// Consecutive wrong passwords; LogInManager sets it to 0 when a lockout starts and on a
        /// correct password.
        /// </summary>
        public int AccessFailedCount { get; set; }

        /// <summary>
        /// UTC time until which logins are refused; null when the user is not locked.
        /// </summary>
        public System.DateTime? LockoutEndDateUtc { get; set; }

        /// <summary>
        /// Maps the UserRole rows whose UserId column holds this user's id.
        /// </summary>
        [ForeignKey("UserId")]
        public virtual ICollection<UserRole> Roles { get; set; }

        public void SetNormalizedNames()
        {
            NormalizedUserName = UserName?.ToUpperInvariant();
            NormalizedEmailAddress = EmailAddress?.ToUpperInvariant();
        }

        public static User CreateTenantAdminUser(int tenantId)
        {
            var user = new User
            {
                TenantId = tenantId,
                UserName = AdminUserName,
                Name = AdminUserName,
                Surname = AdminUserName,
                EmailAddress = $"admin@tenant{tenantId}.local",
                UserType = 0,
                AccountType = 1,
                IsEmailConfirmed = true,
                Password = new PasswordHasher().HashPassword(DefaultPassword),
                Roles = new List<UserRole>()
            };
            // Normalized names are set here because the admin is built directly. The email is made
            // from the tenant id, so it differs for each tenant.
            user.SetNormalizedNames();
            return user;
        }
    }
}
