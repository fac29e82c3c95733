// Stands in for the IwbZero framework: its ABP module, putting the Iwb session, the setting store and definitions
// in place of ABP's defaults.
using Abp.Configuration;
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.Modules;
using Abp.Runtime.Session;
using Castle.MicroKernel.Registration;
using IwbZero.Configuration;
using IwbZero.Runtime.Session;

namespace IwbZero
{
    public class IwbZeroModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.ReplaceService(typeof(IAbpSession), () => IocManager.IocContainer.Register(
                Component.For<IAbpSession, IIwbSession>().ImplementedBy<IwbSession>().LifestyleSingleton()));
            Configuration.ReplaceService<ISettingStore, IwbSettingStore>(DependencyLifeStyle.Transient);
            Configuration.ReplaceService<ISettingDefinitionManager, IwbSettingDefinitionManager>();
        }
    }
}
