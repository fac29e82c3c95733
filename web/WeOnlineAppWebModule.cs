/*
 * Registers the web layer as an ABP module on top of ASP.NET Core and the application module. It
 * exposes application services as controllers, swaps in the Tenant-table tenant store and
 * registers this assembly's classes by convention.
 */
using System.Reflection;
using Abp.AspNetCore;
using Abp.AspNetCore.Configuration;
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.Modules;
using Abp.MultiTenancy;
using WeOnlineApp.Web.MultiTenancy;

namespace WeOnlineApp.Web
{
    [DependsOn(typeof(AbpAspNetCoreModule), typeof(WeOnlineAppApplicationModule))]
    public class WeOnlineAppWebModule : AbpModule
    {
        public override void PreInitialize()
        {
            // The application services become /api/services/app/{service}/{method}.
            Configuration.Modules.AbpAspNetCore().CreateControllersForAppServices(typeof(WeOnlineAppApplicationModule).Assembly);
            // Transient, so each resolution gets a new store.
            Configuration.ReplaceService<ITenantStore, TenantStore>(DependencyLifeStyle.Transient);
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(Assembly.GetExecutingAssembly());
        }
    }
}
