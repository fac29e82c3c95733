/*
 * Lets a signed-in user store a theme name as their own user-level App.UiTheme setting; the
 * class-level authorization attribute keeps anonymous callers out.
 */
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Runtime.Session;
using WeOnlineApp.BaseSystem.Configuration.Dto;

namespace WeOnlineApp.BaseSystem.Configuration
{
    [AbpAuthorize]
    public class ConfigurationAppService : IwbAppServiceBase, IConfigurationAppService
    {
        public ConfigurationAppService() : base(null)
        {
        }

        public async Task ChangeUiTheme(ChangeUiThemeInput input)
        {
            await SettingManager.ChangeSettingForUserAsync(AbpSession.ToUserIdentifier(), "App.UiTheme", input.Theme);
        }
    }
}
