// Stands in for the IwbZero framework: base of the application services.
using System.Linq;
using Abp.Application.Services;
using Abp.Runtime.Caching;
using Abp.UI;
using IwbZero.Runtime.Session;
using IwbZero.ToolCommon.Lambda;
using Microsoft.AspNet.Identity;

namespace IwbZero.AppServiceBase
{
    public abstract class IwbZeroAppServiceBase : ApplicationService
    {
        protected IwbZeroAppServiceBase()
        {
            LocalizationSourceName = IwbConsts.LocalizationSourceName;
        }

        public ICacheManager CacheManager { get; set; }

        /// <summary>The session with the signed-in user's details.</summary>
        protected new IIwbSession AbpSession => base.AbpSession as IIwbSession;

        /// <summary>Raises a user-friendly error with the localized text of <paramref name="key"/>.</summary>
        protected void ThrowError(string key, bool log = false) => IwbErrors.Throw(L(key), log, Logger);

        /// <summary>Raises a user-friendly error when <paramref name="error"/> has text.</summary>
        protected virtual void CheckErrors(string error)
        {
            if (!string.IsNullOrEmpty(error))
                throw new UserFriendlyException(error);
        }

        protected void CheckErrors(IdentityResult result) => IwbErrors.Check(result);

        protected IQueryable<T> ApplyFilter<T>(IQueryable<T> query, IIwbPagedRequest input) =>
            LambdaHelper.ApplyFilter(query, input);
    }

    internal static class IwbErrors
    {
        public static void Throw(string message, bool log, Castle.Core.Logging.ILogger logger)
        {
            if (log)
                logger.Warn(message);
            throw new UserFriendlyException(message);
        }

        public static void Check(IdentityResult result)
        {
            if (!result.Succeeded)
                throw new UserFriendlyException(string.Join(" ", result.Errors));
        }
    }
}
