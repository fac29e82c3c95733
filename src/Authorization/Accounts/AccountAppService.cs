/*
 * Serves the account calls made before login: checking whether a tenancy name points to a usable
 * tenant, and letting a user register. Registration passes the form fields to the injected
 * registration manager with the email marked unconfirmed. It then reads a user-management setting
 * to tell the caller whether the new account may sign in at once.
 */
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Domain.Uow;
using Abp.Extensions;
using Abp.Linq.Extensions;
using Abp.Runtime.Security;

using IwbZero.Authorization.Base.Users;

using WeOnlineApp.Authorization.Accounts.Dto;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.MultiTenancy;


namespace WeOnlineApp.Authorization.Accounts
{
    public class AccountAppService : IwbAppServiceBase, IAccountAppService
    {
        private readonly UserRegistrationManager _userRegistrationManager;

        public AccountAppService(
            UserRegistrationManager userRegistrationManager
            ) : base(null)
        {
            _userRegistrationManager = userRegistrationManager;
        }

        public async Task<IsTenantAvailableOutput> IsTenantAvailable(IsTenantAvailableInput input)
        {
            var tenant = await TenantManager.FindByTenancyNameAsync(input.TenancyName);
            // The checks run in order. An unknown name reports NotFound before activity is looked
            // at, and only an active tenant reports Available together with its Id.
            if (tenant == null)
            {
                return new IsTenantAvailableOutput(TenantAvailabilityState.NotFound);
            }

            if (!tenant.IsActive)
            {
                return new IsTenantAvailableOutput(TenantAvailabilityState.InActive);
            }

            return new IsTenantAvailableOutput(TenantAvailabilityState.Available, tenant.Id);
        }

        public async Task<RegisterOutput> Register(RegisterInput input)
        {
            var user = await _userRegistrationManager.RegisterAsync(
                input.Name,
                input.Surname,
                input.EmailAddress,
                input.UserName,
                input.Password,
                false //isEmailConfirmed
            );

            var isEmailConfirmationRequiredForLogin = await SettingManager.GetSettingValueAsync<bool>("Abp.Zero.UserManagement.IsEmailConfirmationRequiredForLogin");

            // Example: an active user with an unconfirmed email gets CanLogin true only when the
            // setting is false, and stays false while the setting is true. An inactive user gets
            // false either way.
            return new RegisterOutput
            {
                CanLogin = user.IsActive && (user.IsEmailConfirmed || !isEmailConfirmationRequiredForLogin)
            };
        }
    }
}
