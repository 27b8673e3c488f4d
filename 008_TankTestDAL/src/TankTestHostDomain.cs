/*
 * Builds NHibernate session factories over SQLite files. TankTestHostDomain creates one shared
 * factory for the host database when the class is first used, creating the file and folder or
 * updating the schema as needed. TankTestDomain builds a new factory on each call for a given data
 * file, choosing its mapping set from the file name; its clean variant deletes and recreates that
 * file first. Callers own factories from TankTestDomain and must dispose them.
 */
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;

using System.IO;

namespace TankTest.DAL
{
    public class TankTestHostDomain
    {
       /// <summary>
       /// The host database path, read from settings once at type initialization.
       /// </summary>
       static string DbFile = Path.Combine(Common.Settings.DataFolder, Common.Settings.HostDatabaseName);  
       
        /// <summary>
        /// Static initializers run in the order written, so DbFile must stay above this line;
        /// otherwise it would still be null when CreateSessionFactory uses it.
        /// </summary>
        public static ISessionFactory sessionFactory = CreateSessionFactory();

        /// <summary>
        /// Maps download, operator, report, report-document and user-config types, logs formatted
        /// SQL, and runs BuildSchema before the factory is built.
        /// </summary>
        private static ISessionFactory CreateSessionFactory()
        {
            return Fluently.Configure()
              .Database(SQLiteConfiguration.Standard.Driver<MonoSqliteDriver>()
                .UsingFile(DbFile)
                .ShowSql().FormatSql())
                .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DownloadMap)))
                .Mappings(m => m.FluentMappings.Add(typeof(Mappings.OperatorMap)))
                .Mappings(m => m.FluentMappings.Add(typeof(Mappings.ReportMap)))
                .Mappings(m => m.FluentMappings.Add(typeof(Mappings.ReportDocumentMap)))
                .Mappings(m => m.FluentMappings.Add(typeof(Mappings.UserConfigMap)))
              .ExposeConfiguration(BuildSchema)
              .BuildSessionFactory();
        }

        /// <summary>
        /// Makes sure the host file exists with the current schema: a fresh export when absent, an
        /// in-place update when present.
        /// </summary>
        private static void BuildSchema(Configuration config)
        {
            //if the file doesn't exist then lets create a new one
            if (!File.Exists(DbFile))
            {
                //need to ensure that folder is first created or the DB creation fails and no folder is created
                if (!Directory.Exists(Common.Settings.DataFolder))
                {
                    // SQLite can create the file but not a missing folder, so the folder is
                    // created before the schema export.
                    Directory.CreateDirectory(Common.Settings.DataFolder);
                }
                // Create the new dataFile
                new SchemaExport(config)
                  .Create(false, true);
            }
            else // We will then just keep the db updated.
            {
               // Prints the update script and applies it, adding missing tables and columns to the
               // existing file without recreating it.
               new SchemaUpdate(config).Execute(true, true);
            }
        }
    }

    /// <summary>
    /// Builds a separate factory for each data file given to it; the caller is responsible for
    /// disposing it.
    /// </summary>
    public class TankTestDomain
    {
         /// <summary>
         /// Holds the path from the latest CreateSessionFactory call, because the BuildSchema
         /// callback only receives the Configuration and reads the path from here.
         /// </summary>
         static string DbFile;

        /// <summary>
        /// Opens an existing data file and leaves its schema and contents as they are.
        /// </summary>
        public static ISessionFactory SessionFactory(string dataFile)
        {
            return CreateSessionFactory(dataFile, false);
        }

        /// <summary>
        /// Deletes any existing file at this path and exports a new, empty schema there.
        /// </summary>
        public static ISessionFactory CleanSessionFactory(string dataFile)
        {
            return CreateSessionFactory(dataFile, true);
        }

        /// <summary>
        /// The file name picks between the GARRALIA340 mapping set and the default one; the clean
        /// variant also runs BuildSchema to wipe and recreate the file.
        /// </summary>
        private static ISessionFactory CreateSessionFactory(string dataFile, bool createCleanDataFile)
        {
            DbFile = dataFile;
            // Compares only the file name, with an exact and case-sensitive match, so the folder
            // does not matter.
            if (Path.GetFileName(dataFile) == Common.Settings.GARRALIA340DeviceDatabaseName)
            {
                // The GARRALIA340 set has six maps, the default set seven; it lacks the detail and
                // summary measurement maps and has a tank-test detail map instead.
                if (createCleanDataFile)
                {
                    return Fluently.Configure()
                      .Database(SQLiteConfiguration.Standard.Driver<MonoSqliteDriver>()
                        .UsingFile(dataFile)
                        .ShowSql().FormatSql())
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.PCInformationMapGARRALIA340)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DeviceInformationMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.RefMeasurementMapGARRALIA340)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DynamicMeasurementMapGARRALIA340)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.TankTestDetailMapGARRALIA340)))
                      .Mappings(m => m.FluentMappings.Add(typeof(Mappings.TreeNodeMap)))
                      .ExposeConfiguration(BuildSchema)
                      .BuildSessionFactory();
                }
                else
                {
                    // No schema step here, so the tables must already exist in the file.
                    return Fluently.Configure()
                      .Database(SQLiteConfiguration.Standard.Driver<MonoSqliteDriver>()
                        .UsingFile(dataFile)
                        .ShowSql().FormatSql())
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.PCInformationMapGARRALIA340)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DeviceInformationMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.RefMeasurementMapGARRALIA340)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DynamicMeasurementMapGARRALIA340)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.TankTestDetailMapGARRALIA340)))
                      .Mappings(m => m.FluentMappings.Add(typeof(Mappings.TreeNodeMap)))
                      .BuildSessionFactory();
                }
            }
            else
            {
                // Default mapping set for every other file name.
                if (createCleanDataFile)
                {
                    return Fluently.Configure()
                      .Database(SQLiteConfiguration.Standard.Driver<MonoSqliteDriver>()
                        .UsingFile(dataFile)
                        .ShowSql().FormatSql())
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.PCInformationMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DeviceInformationMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.RefMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DetailMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.SummaryMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DynamicMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.TreeNodeMap)))
                      .ExposeConfiguration(BuildSchema)
                      .BuildSessionFactory();
                }
                else
                {
                    return Fluently.Configure()
                      .Database(SQLiteConfiguration.Standard.Driver<MonoSqliteDriver>()
                        .UsingFile(dataFile)
                        .ShowSql().FormatSql())
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.PCInformationMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DeviceInformationMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.RefMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DetailMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.SummaryMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.DynamicMeasurementMap)))
                        .Mappings(m => m.FluentMappings.Add(typeof(Mappings.TreeNodeMap)))
                      .BuildSessionFactory();
                }
            }
        }

        /// <summary>
        /// Always starts from an empty file: deletes the file named in DbFile and exports the
        /// schema into a new one.
        /// </summary>
        private static void BuildSchema(Configuration config)
        {
            //if the file exists then lets override it
            //always override the data file to have the clean data
            if (File.Exists(DbFile))
            {
                File.Delete(DbFile);
            }
            // buid the clean dataFile
            if (!File.Exists(DbFile))
            {
                // Create(false, true) executes the schema against the file without writing the
                // script to the console.
                new SchemaExport(config)
                    .Create(false, true);
            }
        }
    }
}
