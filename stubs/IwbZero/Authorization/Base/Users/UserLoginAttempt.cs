// Stands in for the IwbZero framework: a recorded sign-in attempt and its outcome.
using System;
using Abp.Domain.Entities;
using Abp.Timing;

namespace IwbZero.Authorization.Base.Users
{
    public class UserLoginAttempt : Entity<long>, IMayHaveTenant
    {
        public int? TenantId { get; set; }

        public string TenancyName { get; set; }

        public long? UserId { get; set; }

        public string UserNameOrEmailAddress { get; set; }

        public string ClientIpAddress { get; set; }

        public string ClientName { get; set; }

        public string BrowserInfo { get; set; }

        public UserLoginResult Result { get; set; }

        public DateTime CreationTime { get; set; } = Clock.Now;
    }

    /// <summary>Outcome of a sign-in (as the log-in manager reports it).</summary>
    public enum IwbLoginResultType
    {
        Success = 1,
        InvalidUserNameOrEmailAddress = 2,
        InvalidPassword = 3,
        UserIsNotActive = 4,
        InvalidTenancyName = 5,
        TenantIsNotActive = 6,
        UserEmailIsNotConfirmed = 7,
        LockedOut = 8
    }

    /// <summary>Outcome of a recorded sign-in attempt; same values as <see cref="IwbLoginResultType"/>.</summary>
    public enum UserLoginResult
    {
        Success = 1,
        InvalidUserNameOrEmailAddress = 2,
        InvalidPassword = 3,
        UserIsNotActive = 4,
        InvalidTenancyName = 5,
        TenantIsNotActive = 6,
        UserEmailIsNotConfirmed = 7,
        LockedOut = 8
    }
}
