/*
 * Declares one asynchronous application service operation that changes the UI theme from its
 * input.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using WeOnlineApp.BaseSystem.Configuration.Dto;

namespace WeOnlineApp.BaseSystem.Configuration
{
    public interface IConfigurationAppService : IApplicationService
    {
        Task ChangeUiTheme(ChangeUiThemeInput input);
    }
}
