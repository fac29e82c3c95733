/*
 * Sets up EF6 in code to use System.Data.SQLite, registering the ADO.NET factory under both
 * invariant names and the provider services under "System.Data.SQLite".
 */
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace WeOnlineApp.EntityFramework
{
    /// <summary>Code-based EF6 configuration for the SQLite provider (no entityFramework section in App.config).</summary>
    public class WeOnlineAppDbConfiguration : DbConfiguration
    {
        public WeOnlineAppDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite",
                (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            // A null initializer stops EF from creating or checking the database;
            // WeOnlineAppDataModule builds the schema itself from its embedded scripts.
            SetDatabaseInitializer<WeOnlineAppDbContext>(null);
        }
    }
}
