// Stands in for the IwbZero framework: the session with the signed-in user's details.
using System.Collections.Generic;
using Abp.Runtime.Session;

namespace IwbZero.Runtime.Session
{
    public interface IIwbSession : IAbpSession
    {
        string UserName { get; }

        string RealName { get; }

        string EmailAddress { get; }

        string AvatarImagePath { get; }

        int? UserType { get; }

        int? AccountType { get; }

        string AccountNo { get; }

        List<string> UserRoles { get; }

        List<string> UserRoleIds { get; }
    }

    /// <summary>Claim types the login writes and <see cref="IwbSession"/> reads (several values: one claim each).</summary>
    public static class IwbClaimTypes
    {
        public const string UserName = "Iwb.UserName";
        public const string RealName = "Iwb.RealName";
        public const string EmailAddress = "Iwb.EmailAddress";
        public const string AvatarImagePath = "Iwb.AvatarImagePath";
        public const string UserType = "Iwb.UserType";
        public const string AccountType = "Iwb.AccountType";
        public const string AccountNo = "Iwb.AccountNo";
        public const string UserRoles = "Iwb.UserRoles";
        public const string UserRoleIds = "Iwb.UserRoleIds";
    }
}
