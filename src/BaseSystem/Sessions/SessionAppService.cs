/*
 * Builds the login summary for the current request from the session. The user and the tenant are
 * each loaded and mapped only when the session carries their id, so an anonymous host call returns
 * an output with both left null.
 */
using Abp.Auditing;
using System;
using System.Threading.Tasks;

using IwbZero.Runtime.Session;

using WeOnlineApp.BaseSystem.Sessions.Dto;

namespace WeOnlineApp.BaseSystem.Sessions
{
    public class SessionAppService : IwbAppServiceBase, ISessionAppService
    {
        public SessionAppService() : base(null)
        {
        }

        [DisableAuditing]
        public async Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations()
        {
            var output = new GetCurrentLoginInformationsOutput();

            if (AbpSession.UserId.HasValue)
            {
                output.User = ObjectMapper.Map<UserLoginInfoDto>(await GetCurrentUserAsync());
            }

            if (AbpSession.TenantId.HasValue)
            {
                output.Tenant = ObjectMapper.Map<TenantLoginInfoDto>(await GetCurrentTenantAsync());
            }

            return output;
        }
    }
}
