/*
 * Authenticates a user name or email address with a password inside a tenant, and writes one
 * UserLoginAttempt row per call whatever the outcome. LoginAsync resolves the tenant, switches the
 * unit of work to it and calls LoginInternalAsync. LoginInternalAsync checks in a fixed order:
 * tenancy name, tenant active, user found, lockout, password, user active, email confirmation.
 * Wrong passwords are counted on the user, and a lockout time is set when the count reaches the
 * limit; a correct password clears both. The result type, with the tenant and user where known,
 * goes back in a LoginResult.
 */
using System.Threading.Tasks;
using Abp.Auditing;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Abp.Timing;
using IwbZero.Authorization.Base.Users;
using Microsoft.AspNet.Identity;
using WeOnlineApp.MultiTenancy;

namespace WeOnlineApp.Authorization.Users
{
    /// <summary>Outcome of a login: the result type and, on success, the user and tenant.</summary>
    public class LoginResult
    {
        public LoginResult(IwbLoginResultType result, Tenant tenant = null, User user = null)
        {
            Result = result;
            Tenant = tenant;
            User = user;
        }

        public IwbLoginResultType Result { get; }
        public Tenant Tenant { get; }
        public User User { get; }
    }

    /// <summary>
    /// Checks a login, records every attempt as a UserLoginAttempt row, and locks the user for
    /// <see cref="LockoutSeconds"/> after <see cref="MaxFailedAttempts"/> wrong passwords in a row
    /// (UserManager.UnLockUserLogin undoes it).
    /// </summary>
    public class LogInManager : DomainService
    {
        /// <summary>
        /// Counted on User.AccessFailedCount; the wrong password that reaches this count starts the
        /// lockout.
        /// </summary>
        public const int MaxFailedAttempts = 5;
        public const int LockoutSeconds = 300;

        private readonly IRepository<User, long> _userRepository;
        private readonly IRepository<Tenant> _tenantRepository;
        private readonly IRepository<UserLoginAttempt, long> _attemptRepository;

        public LogInManager(IRepository<User, long> userRepository, IRepository<Tenant> tenantRepository,
            IRepository<UserLoginAttempt, long> attemptRepository)
        {
            _userRepository = userRepository;
            _tenantRepository = tenantRepository;
            _attemptRepository = attemptRepository;
        }

        /// <summary>
        /// The default null session has no tenant, so without injection a login with no tenancy
        /// name looks among host users.
        /// </summary>
        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;
        public IClientInfoProvider ClientInfoProvider { get; set; } = NullClientInfoProvider.Instance;

        /// <summary>
        /// Runs in the caller's unit of work (or its own). Without a tenancy name the login is in the
        /// current session's tenant (the host when none).
        /// </summary>
        public async Task<LoginResult> LoginAsync(string userNameOrEmailAddress, string plainPassword, string tenancyName = null)
        {
            using (var uow = UnitOfWorkManager.Begin())
            {
                var tenantId = AbpSession.TenantId;
                Tenant tenant = null;
                // An unknown tenancy name leaves tenant and tenantId null; LoginInternalAsync then
                // sees a tenancy name with no tenant and reports InvalidTenancyName.
                if (!string.IsNullOrEmpty(tenancyName))
                {
                    tenant = await _tenantRepository.FirstOrDefaultAsync(t => t.TenancyName == tenancyName);
                    tenantId = tenant?.Id;
                }
                LoginResult result;
                // The user lookup, any update to the user and the attempt row all run in the
                // resolved tenant's data context.
                using (CurrentUnitOfWork.SetTenantId(tenantId))
                {
                    result = await LoginInternalAsync(userNameOrEmailAddress, plainPassword, tenancyName, tenant, tenantId);
                    // Written for every outcome, including failures, with a user id only when a
                    // user was found. The result type is cast to UserLoginResult, so the two enums
                    // must keep matching numeric values.
                    await _attemptRepository.InsertAsync(new UserLoginAttempt
                    {
                        TenantId = tenantId,
                        TenancyName = tenancyName,
                        UserId = result.User?.Id,
                        UserNameOrEmailAddress = userNameOrEmailAddress,
                        ClientIpAddress = ClientInfoProvider.ClientIpAddress,
                        ClientName = ClientInfoProvider.ComputerName,
                        BrowserInfo = ClientInfoProvider.BrowserInfo,
                        Result = (UserLoginResult)result.Result,
                        CreationTime = Clock.Now
                    });
                    // Completing saves the attempt row together with any change to the user's
                    // failure count or lockout made in LoginInternalAsync.
                    await uow.CompleteAsync();
                }
                return result;
            }
        }

        private async Task<LoginResult> LoginInternalAsync(string userNameOrEmailAddress, string plainPassword,
            string tenancyName, Tenant tenant, int? tenantId)
        {
            // The tenant checks apply only when a tenancy name was given; a session tenant is used
            // without them.
            if (!string.IsNullOrEmpty(tenancyName))
            {
                if (tenant == null)
                {
                    return new LoginResult(IwbLoginResultType.InvalidTenancyName);
                }
                if (!tenant.IsActive)
                {
                    return new LoginResult(IwbLoginResultType.TenantIsNotActive, tenant);
                }
            }

            // Matches either the user name or the email address, only within tenantId, which is
            // null for the host.
            var user = await _userRepository.FirstOrDefaultAsync(u => u.TenantId == tenantId &&
                (u.UserName == userNameOrEmailAddress || u.EmailAddress == userNameOrEmailAddress));
            if (user == null)
            {
                return new LoginResult(IwbLoginResultType.InvalidUserNameOrEmailAddress, tenant);
            }
            // A null LockoutEndDateUtc compares as false, so a user who was never locked passes.
            // Because this comes before the password check, a locked user gets LockedOut even with
            // the right password, and the counter does not move.
            if (user.LockoutEndDateUtc > Clock.Now.ToUniversalTime())
            {
                return new LoginResult(IwbLoginResultType.LockedOut, tenant, user);
            }
            if (new PasswordHasher().VerifyHashedPassword(user.Password, plainPassword) == PasswordVerificationResult.Failed)
            {
                user.AccessFailedCount++;
                // Example: with four failures stored, a fifth wrong password makes the count 5.
                // That resets the count to 0 and sets the lockout end 300 seconds ahead. This
                // attempt still reports InvalidPassword, and attempts until the lockout ends
                // report LockedOut.
                if (user.AccessFailedCount >= MaxFailedAttempts)
                {
                    user.AccessFailedCount = 0;
                    user.LockoutEndDateUtc = Clock.Now.ToUniversalTime().AddSeconds(LockoutSeconds);
                }
                await _userRepository.UpdateAsync(user);
                return new LoginResult(IwbLoginResultType.InvalidPassword, tenant, user);
            }
            // A correct password clears the failure count and any expired lockout, and the user is
            // saved only when something changed.
            if (user.AccessFailedCount != 0 || user.LockoutEndDateUtc != null)
            {
                user.AccessFailedCount = 0;
                user.LockoutEndDateUtc = null;
                await _userRepository.UpdateAsync(user);
            }
            // Checked after the password, so a wrong password for an inactive user still counts
            // toward the lockout, and a right one returns UserIsNotActive.
            if (!user.IsActive)
            {
                return new LoginResult(IwbLoginResultType.UserIsNotActive, tenant, user);
            }
            // read for the tenant signed into, not for the (anonymous) session of the request
            if (!user.IsEmailConfirmed && await (tenantId.HasValue
                    ? SettingManager.GetSettingValueForTenantAsync<bool>("Abp.Zero.UserManagement.IsEmailConfirmationRequiredForLogin", tenantId.Value)
                    : SettingManager.GetSettingValueForApplicationAsync<bool>("Abp.Zero.UserManagement.IsEmailConfirmationRequiredForLogin")))
            {
                return new LoginResult(IwbLoginResultType.UserEmailIsNotConfirmed, tenant, user);
            }

            return new LoginResult(IwbLoginResultType.Success, tenant, user);
        }
    }
}
