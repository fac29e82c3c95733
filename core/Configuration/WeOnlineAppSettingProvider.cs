/*
 * Registers a fixed set of setting names with default values. Every setting is definable at
 * application, tenant and user scope and visible to clients.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Configuration;

namespace WeOnlineApp.Configuration
{
    /// <summary>Defines every setting name the application reads (values are stored in SysSetting rows).</summary>
    public class WeOnlineAppSettingProvider : SettingProvider
    {
        /// <summary>
        /// Each key becomes one setting definition, and its value is the default used until a
        /// stored value overrides it.
        /// </summary>
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            ["WEENGINEIP"] = "http://127.0.0.1:5081/",
            ["WEDATACENTERIP"] = "http://127.0.0.1:5081/",
            ["SIGONGWULITAG"] = "",
            ["EVALCHECKROLE"] = "N",
            ["SYSTEMUSERPASSWORD"] = "123qwe",
            ["LOGINPAGEPATH"] = "Upload/Login",
            ["HOMEPAGEPATH"] = "Upload/Home",
            ["SYSTEMNAME"] = "WeOnlineApp",
            ["App.UiTheme"] = "default",
            ["Abp.Zero.UserManagement.IsEmailConfirmationRequiredForLogin"] = "false"
        };

        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            // The same scope flags and client visibility apply to every entry; a setting needing
            // different ones can't be added through this dictionary alone.
            return Defaults.Select(d => new SettingDefinition(d.Key, d.Value,
                scopes: SettingScopes.Application | SettingScopes.Tenant | SettingScopes.User, isVisibleToClients: true));
        }
    }
}
