/*
 * Answers ABP permission checks by opening a unit of work switched to the user's tenant and asking
 * UserManager. A user's own grant rows decide first, and the grants of the user's roles decide
 * otherwise. The session overloads resolve the current user, and the synchronous overloads block
 * on the async ones.
 */
using System.Threading.Tasks;
using Abp;
using Abp.Authorization;
using Abp.Domain.Uow;
using Abp.Runtime.Session;
using Abp.Threading;
using WeOnlineApp.Authorization.Users;

namespace WeOnlineApp.Authorization
{
    /// <summary>
    /// ABP's permission checker over the PermissionSetting rows of the user and of the user's roles
    /// (see <see cref="UserManager.IsGrantedAsync(long,string)"/>).
    /// </summary>
    public class PermissionChecker : IPermissionChecker
    {
        private readonly UserManager _userManager;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public PermissionChecker(UserManager userManager, IUnitOfWorkManager unitOfWorkManager)
        {
            _userManager = userManager;
            _unitOfWorkManager = unitOfWorkManager;
        }

        /// <summary>
        /// Defaults to the null session, which has no user id, so checks return false until the
        /// real session is injected.
        /// </summary>
        public IAbpSession AbpSession { get; set; } = NullAbpSession.Instance;

        public Task<bool> IsGrantedAsync(string permissionName)
        {
            // Anonymous callers get false without any database query.
            return AbpSession.UserId.HasValue
                ? IsGrantedAsync(AbpSession.ToUserIdentifier(), permissionName)
                : Task.FromResult(false);
        }

        public bool IsGranted(string permissionName)
        {
            return AsyncHelper.RunSync(() => IsGrantedAsync(permissionName));
        }

        public async Task<bool> IsGrantedAsync(UserIdentifier user, string permissionName)
        {
            // SetTenantId acts on the current unit of work, so it must come after Begin; it makes
            // the grant queries read the rows of the user's tenant.
            using (var uow = _unitOfWorkManager.Begin())
            using (_unitOfWorkManager.Current.SetTenantId(user.TenantId))
            {
                var granted = await _userManager.IsGrantedAsync(user.UserId, permissionName);
                await uow.CompleteAsync();
                return granted;
            }
        }

        public bool IsGranted(UserIdentifier user, string permissionName)
        {
            return AsyncHelper.RunSync(() => IsGrantedAsync(user, permissionName));
        }
    }
}
