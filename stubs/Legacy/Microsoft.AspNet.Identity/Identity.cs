// Stands in for classic ASP.NET Identity (Microsoft.AspNet.Identity): IdentityResult, PasswordHasher over ASP.NET Core Identity's hasher.
using System.Collections.Generic;
using System.Linq;
using CoreHasher = Microsoft.AspNetCore.Identity.PasswordHasher<object>;
using CoreResult = Microsoft.AspNetCore.Identity.PasswordVerificationResult;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        private IdentityResult(bool succeeded, IEnumerable<string> errors)
        {
            Succeeded = succeeded;
            Errors = errors.ToList();
        }

        public bool Succeeded { get; }
        public IEnumerable<string> Errors { get; }
        public static IdentityResult Success { get; } = new IdentityResult(true, new string[0]);
        public static IdentityResult Failed(params string[] errors) => new IdentityResult(false, errors ?? new string[0]);
    }

    public enum PasswordVerificationResult
    {
        Failed = 0,
        Success = 1,
        SuccessRehashNeeded = 2
    }

    public class PasswordHasher
    {
        private static readonly CoreHasher Hasher = new CoreHasher();

        /// <summary>
        /// Hashes in ASP.NET Core Identity's format.
        /// </summary>
        public virtual string HashPassword(string password) => Hasher.HashPassword(null, password);

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            // A null provided password gives Failed here, where classic Identity throws
            // ArgumentNullException.
            if (string.IsNullOrEmpty(hashedPassword) || providedPassword == null) return PasswordVerificationResult.Failed;
            switch (Hasher.VerifyHashedPassword(null, hashedPassword, providedPassword))
            {
                case CoreResult.Success: return PasswordVerificationResult.Success;
                case CoreResult.SuccessRehashNeeded: return PasswordVerificationResult.SuccessRehashNeeded;
                default: return PasswordVerificationResult.Failed;
            }
        }
    }
}
