/*
 * Base class for application services in this app: the constructor keeps an optional cache manager
 * and sets the states, GUID and notification managers to null-object instances, so the service can
 * run before anything assigns real ones. The helpers read the current user and tenant ids from the
 * ABP session and load them through UserManager and TenantManager. CheckErrors turns an error
 * string into an exception whose message the client is shown.
 */
using Abp.Application.Services;
using Abp.Authorization;
using Abp.Domain.Uow;
using Abp.Runtime.Caching;
using Abp.Runtime.Session;
using Abp.UI;
using System;
using System.Threading.Tasks;
using WeOnlineApp.Authorization.Users;
using WeOnlineApp.CommonManager.AppGuids;
using WeOnlineApp.CommonManager.Notifications;
using WeOnlineApp.CommonManager.States;
using WeOnlineApp.MultiTenancy;
using IwbZero.AppServiceBase;

namespace WeOnlineApp
{
    /// <summary>
    /// ApplicationService的基类
    /// </summary>
    public abstract class IwbAppServiceBase : IwbZeroAppServiceBase
    {
        protected IwbAppServiceBase(ICacheManager cacheManager = null)
        {
            // Stays null when the service is built without a cache manager.
            CacheManager = cacheManager;

            StatesManager = NullStatesManager.Instance;
            AppGuidManager = NullAppGuidManager.Instance;
            NoticeManager = NullNotificationManager.Instance;
        }

        /// <summary>
        /// 管理租户的类
        /// </summary>
        public TenantManager TenantManager { get; set; }

        /// <summary>
        /// 管理用户的类
        /// </summary>
        public UserManager UserManager { get; set; }

        public INotificationManager NoticeManager { get; set; }

        public IStatesManager StatesManager { get; set; }

        public IAppGuidManager AppGuidManager { get; set; }

        protected virtual async Task<User> GetCurrentUserAsync()
        {
            // GetUserId throws when the session has no user, so the null check below only covers
            // an id with no matching user.
            var user = await UserManager.FindByIdAsync(AbpSession.GetUserId());
            if (user == null)
            {
                throw new ApplicationException("There is no current user!");
            }

            return user;
        }

        protected virtual Task<Tenant> GetCurrentTenantAsync()
        {
            return TenantManager.GetByIdAsync(AbpSession.GetTenantId());
        }

        /// <summary>
        /// Error strings go out as UserFriendlyException so their text is shown to the caller.
        /// </summary>
        protected override void CheckErrors(string error)
        {
            throw new UserFriendlyException(error);
        }
    }
}
