// Stands in for SQL Server Compact's EF6 provider services: wraps System.Data.SQLite.EF6 1.0.115.5 so it works with System.Data.SQLite 2.0.4.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace SQLiteStandIn
{
    public class SQLiteStandInProviderServices : DbProviderServices
    {
        public static readonly SQLiteStandInProviderServices Instance = new();

        private readonly DbProviderServices Inner = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        // Registered by app.config (entityFramework/providers); brings its own migration SQL generator, as real providers do.
        private SQLiteStandInProviderServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(() => new SQLiteMigrationSqlGenerator(), "System.Data.SQLite"));
        }

        protected override string GetDbProviderManifestToken(DbConnection Connection)
        {
            // This always returns "SQLite", whatever the connection, whereas SQL Server Compact's
            // provider returns its own version token.
            return "SQLite";
        }

        // The provider's own manifest constructor calls SQLiteConnection.ParseConnectionString, which 2.0.4 lacks;
        // build the same object without that constructor and give it the default options.
        protected override DbProviderManifest GetDbProviderManifest(string ManifestToken)
        {
            var ManifestType = Inner.GetType().Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            var Manifest = FormatterServices.GetUninitializedObject(ManifestType);
            var Xml = (XmlReader)ManifestType.GetMethod("GetProviderManifest", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(XmlReader) }, null).Invoke(Manifest, new object[] { Xml });
            ManifestType.GetMethod("SetFromOptions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Manifest, new object[] { null });
            return (DbProviderManifest)Manifest;
        }

        // last_rows_affected() exists only in SQLite.Interop; SQLite's changes() gives the same number.
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest ProviderManifest, DbCommandTree CommandTree)
        {
            var Command = Inner.CreateCommandDefinition(ProviderManifest, CommandTree).CreateCommand();
            Command.CommandText = Command.CommandText.Replace("last_rows_affected()", "changes()");
            return CreateCommandDefinition(Command);
        }

        protected override bool DbDatabaseExists(DbConnection Connection, int? CommandTimeout, StoreItemCollection StoreItemCollection)
        {
            return File.Exists(GetFileName(Connection));
        }

        protected override void DbCreateDatabase(DbConnection Connection, int? CommandTimeout, StoreItemCollection StoreItemCollection)
        {
            // This creates only an empty file and ignores the timeout and the store item
            // collection, whereas SQL Server Compact's provider also creates the tables that the
            // store item collection describes.
            File.Create(GetFileName(Connection)).Dispose();
        }

        private static string GetFileName(DbConnection Connection)
        {
            return new SQLiteConnectionStringBuilder(Connection.ConnectionString).DataSource;
        }
    }
}
