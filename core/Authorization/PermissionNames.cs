/*
 * Declares the permission names as dot-separated paths whose segments form a tree. Pages is the
 * root, and SystemMg, TrainMg and UserSysSetting sit under it. Each module groups feature nodes,
 * and leaf nodes name single operations on a feature. The constants only hold strings; code that
 * defines, stores or checks permissions uses them so that definitions, grant rows and checks agree
 * on spelling.
 */
namespace WeOnlineApp.Authorization
{
    /// <summary>Permission names; each name's parent is the name without its last segment.</summary>
    public static class PermissionNames
    {
        /// <summary>
        /// Root of the tree; every other name starts with this segment.
        /// </summary>
        public const string Pages = "Pages";

        /// <summary>
        /// Module node for system administration; its children are user, role, tenant, setting,
        /// state and help management.
        /// </summary>
        public const string Pages_SystemMg = "Pages.SystemMg";

        /// <summary>
        /// User management has the most operations: besides query, create, update and delete it has
        /// Auth, ResetPassword and ResetLock.
        /// </summary>
        public const string Pages_SystemMg_UserMg = "Pages.SystemMg.UserMg";
        public const string Pages_SystemMg_UserMg_Query = "Pages.SystemMg.UserMg.Query";
        public const string Pages_SystemMg_UserMg_Create = "Pages.SystemMg.UserMg.Create";
        public const string Pages_SystemMg_UserMg_Update = "Pages.SystemMg.UserMg.Update";
        public const string Pages_SystemMg_UserMg_Delete = "Pages.SystemMg.UserMg.Delete";
        public const string Pages_SystemMg_UserMg_Auth = "Pages.SystemMg.UserMg.Auth";
        public const string Pages_SystemMg_UserMg_ResetPassword = "Pages.SystemMg.UserMg.ResetPassword";
        public const string Pages_SystemMg_UserMg_ResetLock = "Pages.SystemMg.UserMg.ResetLock";

        /// <summary>
        /// Role management has the four basic operations plus Auth.
        /// </summary>
        public const string Pages_SystemMg_RoleMg = "Pages.SystemMg.RoleMg";
        public const string Pages_SystemMg_RoleMg_Query = "Pages.SystemMg.RoleMg.Query";
        public const string Pages_SystemMg_RoleMg_Create = "Pages.SystemMg.RoleMg.Create";
        public const string Pages_SystemMg_RoleMg_Update = "Pages.SystemMg.RoleMg.Update";
        public const string Pages_SystemMg_RoleMg_Delete = "Pages.SystemMg.RoleMg.Delete";
        public const string Pages_SystemMg_RoleMg_Auth = "Pages.SystemMg.RoleMg.Auth";

        /// <summary>
        /// Tenant management has only the four basic operations.
        /// </summary>
        public const string Pages_SystemMg_TenantMg = "Pages.SystemMg.TenantMg";
        public const string Pages_SystemMg_TenantMg_Query = "Pages.SystemMg.TenantMg.Query";
        public const string Pages_SystemMg_TenantMg_Create = "Pages.SystemMg.TenantMg.Create";
        public const string Pages_SystemMg_TenantMg_Update = "Pages.SystemMg.TenantMg.Update";
        public const string Pages_SystemMg_TenantMg_Delete = "Pages.SystemMg.TenantMg.Delete";

        /// <summary>
        /// Setting management has only query and update; there is no create or delete node.
        /// </summary>
        public const string Pages_SystemMg_SettingMg = "Pages.SystemMg.SettingMg";
        public const string Pages_SystemMg_SettingMg_Query = "Pages.SystemMg.SettingMg.Query";
        public const string Pages_SystemMg_SettingMg_Update = "Pages.SystemMg.SettingMg.Update";

        /// <summary>
        /// State management has the four basic operations.
        /// </summary>
        public const string Pages_SystemMg_StateMg = "Pages.SystemMg.StateMg";
        public const string Pages_SystemMg_StateMg_Query = "Pages.SystemMg.StateMg.Query";
        public const string Pages_SystemMg_StateMg_Create = "Pages.SystemMg.StateMg.Create";
        public const string Pages_SystemMg_StateMg_Update = "Pages.SystemMg.StateMg.Update";
        public const string Pages_SystemMg_StateMg_Delete = "Pages.SystemMg.StateMg.Delete";

        /// <summary>
        /// Help management has no Query node; only create, update and delete are named.
        /// </summary>
        public const string Pages_SystemMg_HelpMg = "Pages.SystemMg.HelpMg";
        public const string Pages_SystemMg_HelpMg_Create = "Pages.SystemMg.HelpMg.Create";
        public const string Pages_SystemMg_HelpMg_Update = "Pages.SystemMg.HelpMg.Update";
        public const string Pages_SystemMg_HelpMg_Delete = "Pages.SystemMg.HelpMg.Delete";

        /// <summary>
        /// Second module node, holding the camp management feature.
        /// </summary>
        public const string Pages_TrainMg = "Pages.TrainMg";

        /// <summary>
        /// Besides the four basic operations, camp management has Attach and Tag nodes.
        /// </summary>
        public const string Pages_TrainMg_CampMg = "Pages.TrainMg.CampMg";
        public const string Pages_TrainMg_CampMg_Query = "Pages.TrainMg.CampMg.Query";
        public const string Pages_TrainMg_CampMg_Create = "Pages.TrainMg.CampMg.Create";
        public const string Pages_TrainMg_CampMg_Update = "Pages.TrainMg.CampMg.Update";
        public const string Pages_TrainMg_CampMg_Delete = "Pages.TrainMg.CampMg.Delete";
        public const string Pages_TrainMg_CampMg_Attach = "Pages.TrainMg.CampMg.Attach";
        public const string Pages_TrainMg_CampMg_Tag = "Pages.TrainMg.CampMg.Tag";

        /// <summary>
        /// Third node under Pages. Its children are operations with no feature level in between, so
        /// these names have three segments instead of four.
        /// </summary>
        public const string Pages_UserSysSetting = "Pages.UserSysSetting";
        public const string Pages_UserSysSetting_LoginImage = "Pages.UserSysSetting.LoginImage";
        public const string Pages_UserSysSetting_HomeImage = "Pages.UserSysSetting.HomeImage";
        public const string Pages_UserSysSetting_RefreshCache = "Pages.UserSysSetting.RefreshCache";
        public const string Pages_UserSysSetting_RefreshLang = "Pages.UserSysSetting.RefreshLang";
    }
}
