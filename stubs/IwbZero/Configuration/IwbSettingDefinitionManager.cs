// Stands in for the IwbZero framework: setting definitions from the providers, and for a name they lack,
// from its application row in SysSetting (a setting added as a row is defined by it).
using System.Collections.Generic;
using Abp.Configuration;
using Abp.Dependency;

namespace IwbZero.Configuration
{
    public class IwbSettingDefinitionManager : ISettingDefinitionManager
    {
        private readonly ISettingDefinitionManager _definitions;
        private readonly IIocResolver _iocResolver;

        public IwbSettingDefinitionManager(IIocResolver iocResolver)
        {
            // ABP's own manager (an internal class, still registered under its type) holds the providers' definitions
            _definitions = (ISettingDefinitionManager)iocResolver.Resolve(typeof(SettingDefinition).Assembly.GetType("Abp.Configuration.SettingDefinitionManager"));
            _iocResolver = iocResolver;
        }

        public SettingDefinition GetSettingDefinition(string name)
        {
            foreach (var definition in _definitions.GetAllSettingDefinitions())
                if (definition.Name == name)
                    return definition;
            using var store = _iocResolver.ResolveAsDisposable<ISettingStore>();
            var row = store.Object.GetSettingOrNull(null, null, name);
            return row == null
                ? _definitions.GetSettingDefinition(name)
                : new SettingDefinition(name, row.Value, scopes: SettingScopes.Application | SettingScopes.Tenant | SettingScopes.User);
        }

        public IReadOnlyList<SettingDefinition> GetAllSettingDefinitions() => _definitions.GetAllSettingDefinitions();
    }
}
