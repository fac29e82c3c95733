// Stands in for classic ASP.NET Identity (Microsoft.AspNet.Identity): IdentityResult, PasswordHasher over ASP.NET Core Identity's hasher.
using System.Collections.Generic;
using System.Linq;
using CoreHasher = Microsoft.AspNetCore.Identity.PasswordHasher<object>;
using CoreResult = Microsoft.AspNetCore.Identity.PasswordVerificationResult;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        public IdentityResult(params string[] errors) : this((IEnumerable<string>)errors) { }

        public IdentityResult(IEnumerable<string> errors)
        {
            Errors = (errors ?? Enumerable.Empty<string>()).ToList();
            Succeeded = false;
        }

        protected IdentityResult(bool success)
        {
            Succeeded = success;
            Errors = new string[0];
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
        public static IdentityResult Success { get; } = new IdentityResult(true);
        public static IdentityResult Failed(params string[] errors) => new IdentityResult(errors);
    }

    public enum PasswordVerificationResult
    {
        Failed = 0,
        Success = 1,
        SuccessRehashNeeded = 2
    }

    public interface IPasswordHasher
    {
        string HashPassword(string password);
        PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword);
    }

    public class PasswordHasher : IPasswordHasher
    {
        private static readonly CoreHasher Hasher = new CoreHasher();

        public virtual string HashPassword(string password) => Hasher.HashPassword(null, password);

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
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
