/*
 * Configures the application core for ABP. PreInitialize turns on multi-tenancy, declares English
 * and Simplified Chinese with Chinese as the default, and adds the "IwbZero" XML localization
 * source plus an extension that reads the same folder. It also adds the authorization and setting
 * providers and swaps in the application's PermissionChecker. Initialize registers this assembly's
 * classes with the IoC container by convention. PostInitialize then makes the default-language
 * setting default to the language flagged as default. ABP runs each phase across all modules in
 * dependency order, so the phases of IwbZeroModule run before these.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Abp.Authorization;
using Abp.Configuration;
using Abp.Configuration.Startup;
using Abp.Dependency;
using Abp.Localization;
using Abp.Localization.Dictionaries;
using Abp.Localization.Sources;
using Abp.Modules;
using IwbZero;
using IwbZero.AppServiceBase;
using IwbZero.Localization;
using WeOnlineApp.Authorization;
using WeOnlineApp.Configuration;

namespace WeOnlineApp
{
    /// <summary>
    /// Makes ABP load IwbZeroModule and run each of its phases before the same phase here.
    /// </summary>
    [DependsOn(typeof(IwbZeroModule))]
    public class WeOnlineAppCoreModule : AbpModule
    {
        public override void PreInitialize()
        {
            Configuration.MultiTenancy.IsEnabled = true;

            // The "IwbZero" source reads the XML files copied beside this assembly; the extension over
            // the same folder is what SettingsAppService.LangRefresh re-reads.
            var folder = Path.Combine(Path.GetDirectoryName(typeof(WeOnlineAppCoreModule).Assembly.Location),
                "Localization", IwbConsts.LocalizationSourceName);
            Configuration.Localization.Languages.Add(new LanguageInfo("en", "English"));
            // Exactly one language may carry isDefault, because PostInitialize picks it with
            // Single. None or two would throw InvalidOperationException at startup.
            Configuration.Localization.Languages.Add(new LanguageInfo("zh-Hans", "简体中文", isDefault: true));
            Configuration.Localization.Sources.Add(new DictionaryBasedLocalizationSource(
                IwbConsts.LocalizationSourceName, new IwbXmlFileLocalizationDictionaryProvider(folder)));
            Configuration.Localization.Sources.Extensions.Add(new LocalizationSourceExtensionInfo(
                IwbConsts.LocalizationSourceName, new IwbXmlFileLocalizationDictionaryProvider(folder)));

            Configuration.Authorization.Providers.Add<WeOnlineAppAuthorizationProvider>();
            Configuration.Settings.Providers.Add<WeOnlineAppSettingProvider>();
            // Every resolve of IPermissionChecker now yields a new instance of this application's
            // checker, in place of the one registered by default.
            Configuration.ReplaceService<IPermissionChecker, PermissionChecker>(DependencyLifeStyle.Transient);
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The setting definitions exist at this point, since the PostInitialize of the modules
        /// this one depends on has already run.
        /// </summary>
        public override void PostInitialize()
        {
            // The request culture follows the language setting; without a stored value it is the default language.
            IocManager.Resolve<ISettingDefinitionManager>().GetSettingDefinition(LocalizationSettingNames.DefaultLanguage).DefaultValue =
                Configuration.Localization.Languages.Single(l => l.IsDefault).Name;
        }
    }
}
