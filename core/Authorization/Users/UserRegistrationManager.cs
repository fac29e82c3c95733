/*
 * Registers a new active user in the session's tenant. It builds the User, normalizes its names
 * and passes it with the plain password to UserManager.CreateAsync, which checks for duplicates
 * and hashes the password. A failed result becomes a UserFriendlyException, and pending changes
 * are saved before the user is returned.
 */
using System.Threading.Tasks;
using Abp.Domain.Services;
using Abp.Runtime.Session;
using Abp.UI;

namespace WeOnlineApp.Authorization.Users
{
    /// <summary>Self-registration of an active user in the current session's tenant.</summary>
    public class UserRegistrationManager : DomainService
    {
        private readonly UserManager _userManager;

        public UserRegistrationManager(UserManager userManager)
        {
            _userManager = userManager;
        }

        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public async Task<User> RegisterAsync(string name, string surname, string emailAddress, string userName,
            string plainPassword, bool isEmailConfirmed)
        {
            var user = new User
            {
                TenantId = AbpSession.TenantId,
                Name = name,
                Surname = surname,
                EmailAddress = emailAddress,
                UserName = userName,
                IsActive = true,
                IsEmailConfirmed = isEmailConfirmed
            };
            user.SetNormalizedNames();
            var result = await _userManager.CreateAsync(user, plainPassword);
            if (!result.Succeeded)
            {
                // All error messages of the failed result are joined with spaces into one message.
                throw new UserFriendlyException(string.Join(" ", result.Errors));
            }
            await CurrentUnitOfWork.SaveChangesAsync();
            return user;
        }
    }
}
