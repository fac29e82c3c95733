// Stands in for classic ASP.NET's System.Web.Configuration.WebConfigurationManager; hands on to ConfigurationManager.
using System.Configuration;

namespace System.Web.Configuration
{
    public static class WebConfigurationManager
    {
        public static ConnectionStringSettingsCollection ConnectionStrings => ConfigurationManager.ConnectionStrings;
    }
}
