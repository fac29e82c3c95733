/*
 * Sets up the SQLite data layer. PreInitialize takes the "Default" connection string from the
 * config file as ABP's default, and Initialize registers this assembly's classes by convention.
 * PostInitialize creates the database when it is empty. CreateDatabaseIfEmpty opens its own
 * connection and counts the tables in sqlite_master. If there are none, it runs the embedded
 * schema.sql and then seed.sql in one transaction; ReadScript loads each script from the
 * assembly's manifest resources.
 */
using System.Configuration;
using System.IO;
using System.Reflection;
using Abp.EntityFramework;
using Abp.Modules;
using System.Data.SQLite;

namespace WeOnlineApp
{
    [DependsOn(typeof(WeOnlineAppCoreModule), typeof(AbpEntityFrameworkModule))]
    public class WeOnlineAppDataModule : AbpModule
    {
        public override void PreInitialize()
        {
            // If there is no "Default" entry, the indexer returns null, and reading
            // ConnectionString then throws NullReferenceException at startup.
            Configuration.DefaultNameOrConnectionString = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(Assembly.GetExecutingAssembly());
        }

        public override void PostInitialize()
        {
            CreateDatabaseIfEmpty(Configuration.DefaultNameOrConnectionString);
        }

        /// <summary>When the SQLite file has no tables, runs the embedded schema.sql, then seed.sql.</summary>
        private static void CreateDatabaseIfEmpty(string connectionString)
        {
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var count = connection.CreateCommand())
                {
                    count.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'";
                    // Any existing table skips both scripts, so a file that already holds even one
                    // table is never filled in by them.
                    if ((long)count.ExecuteScalar() > 0) return;
                }
                // Schema and seed commit together. An exception in either leaves the transaction
                // uncommitted and disposing it rolls both back, so the file stays without tables
                // and the next start runs the scripts again.
                using (var transaction = connection.BeginTransaction())
                {
                    // Order matters, since seed.sql writes into tables that schema.sql creates.
                    foreach (var script in new[] { "schema.sql", "seed.sql" })
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandText = ReadScript(script);
                            // System.Data.SQLite runs every statement in the command text, so one
                            // script may hold many statements.
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        private static string ReadScript(string name)
        {
            var assembly = typeof(WeOnlineAppDataModule).Assembly;
            // The resource name is the default namespace plus the file name. A missing resource
            // yields a null stream, and the StreamReader constructor then throws
            // ArgumentNullException.
            using (var stream = assembly.GetManifestResourceStream("WeOnlineApp." + name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
