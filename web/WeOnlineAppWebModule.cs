using System.Reflection;
using Abp.AspNetCore;
using Abp.AspNetCore.Configuration;
using Abp.Modules;

namespace WeOnlineApp.Web
{
    [DependsOn(typeof(AbpAspNetCoreModule), typeof(WeOnlineAppApplicationModule))]
    public class WeOnlineAppWebModule : AbpModule
    {
        public override void PreInitialize()
        {
            // The application services become /api/services/app/{service}/{method}.
            Configuration.Modules.AbpAspNetCore().CreateControllersForAppServices(typeof(WeOnlineAppApplicationModule).Assembly);
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(Assembly.GetExecutingAssembly());
        }
    }
}
