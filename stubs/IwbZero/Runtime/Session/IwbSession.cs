// Stands in for the IwbZero framework: reads the session's user details from the principal's claims.
using System.Collections.Generic;
using System.Linq;
using Abp.Configuration.Startup;
using Abp.MultiTenancy;
using Abp.Runtime;
using Abp.Runtime.Session;

namespace IwbZero.Runtime.Session
{
    public class IwbSession : ClaimsAbpSession, IIwbSession
    {
        public IwbSession(
            IPrincipalAccessor principalAccessor,
            IMultiTenancyConfig multiTenancy,
            ITenantResolver tenantResolver,
            IAmbientScopeProvider<SessionOverride> sessionOverrideScopeProvider)
            : base(principalAccessor, multiTenancy, tenantResolver, sessionOverrideScopeProvider)
        {
        }

        public string UserName => Claim(IwbClaimTypes.UserName);

        public string RealName => Claim(IwbClaimTypes.RealName);

        public string EmailAddress => Claim(IwbClaimTypes.EmailAddress);

        public string AvatarImagePath => Claim(IwbClaimTypes.AvatarImagePath);

        public int? UserType => int.TryParse(Claim(IwbClaimTypes.UserType), out var v) ? v : null;

        public int? AccountType => int.TryParse(Claim(IwbClaimTypes.AccountType), out var v) ? v : null;

        public string AccountNo => Claim(IwbClaimTypes.AccountNo);

        public List<string> UserRoles => Claims(IwbClaimTypes.UserRoles);

        public List<string> UserRoleIds => Claims(IwbClaimTypes.UserRoleIds);

        private string Claim(string type) => PrincipalAccessor.Principal?.FindFirst(type)?.Value;

        private List<string> Claims(string type) =>
            PrincipalAccessor.Principal?.FindAll(type).Select(c => c.Value).ToList() ?? new List<string>();
    }
}
