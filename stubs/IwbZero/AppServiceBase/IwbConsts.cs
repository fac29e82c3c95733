// Stands in for the IwbZero framework: its constants and cache names.
using System.Collections.Generic;
using Abp.Runtime.Caching;

namespace IwbZero.AppServiceBase
{
    public static class IwbConsts
    {
        /// <summary>Name of the localization source of the framework and the application.</summary>
        public const string LocalizationSourceName = "IwbZero";

        /// <summary>Number of the root subject category (the root row is seeded with this id).</summary>
        public const string SubjectCategoryRootNo = "root";

        /// <summary>Client id this back end uses towards the engine and the message broker.</summary>
        public const string ClientName = "WeOnlineApp";
    }

    public static class IwbCacheNames
    {
        /// <summary>Caches that a full cache refresh clears.</summary>
        public static List<string> RefreshList { get; } = new List<string>
        {
            AbpCacheNames.ApplicationSettings, AbpCacheNames.TenantSettings, AbpCacheNames.UserSettings,
            "FunctionCache", "IwbAdminSysState", "IwbAdminSysUserInfo", "UserInfoCache",
            "CampInfoCache", "SceneInfoCache", "PlayReportInfoCache", "PlayRunningInfoCache"
        };
    }
}
