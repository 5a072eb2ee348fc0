// Stands in for SQL Server Compact's migration SQL generator: writes the SQL that EF's automatic migrations need, in SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace SQLiteStandIn
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> MigrationOperations, string ProviderManifestToken)
        {
            var Operations = MigrationOperations.ToList();
            // SQLite cannot add a foreign key to an existing table: they go into CREATE TABLE.
            var ForeignKeys = Operations.OfType<AddForeignKeyOperation>().ToList();
            var Statements = new List<MigrationStatement>();
            foreach (var Operation in Operations)
            {
                switch (Operation)
                {
                    case CreateTableOperation CreateTable:
                        // Foreign keys go inside CREATE TABLE, so a key whose dependent table is
                        // not created in this same batch writes no SQL at all. SQL Server
                        // Compact's generator writes a separate ALTER TABLE … ADD CONSTRAINT
                        // statement for each foreign key.
                        Statements.Add(Statement(CreateTableSql(CreateTable, ForeignKeys.Where(X => X.DependentTable == CreateTable.Name))));
                        break;
                    case AddForeignKeyOperation _:
                        break;
                    case CreateIndexOperation CreateIndex:
                        // The index name is prefixed with its table name here, whereas SQL Server
                        // Compact's generator uses the index name as it stands.
                        Statements.Add(Statement(string.Format("CREATE {0}INDEX [{1}_{2}] ON [{1}] ({3})", CreateIndex.IsUnique ? "UNIQUE " : "", TableName(CreateIndex.Table), CreateIndex.Name, ColumnList(CreateIndex.Columns))));
                        break;
                    case HistoryOperation History:
                        Statements.AddRange(History.CommandTrees.Select(X => Statement(InlineParameters(SQLiteStandInProviderServices.Instance.CreateCommandDefinition(X).CreateCommand()))));
                        break;
                    default:
                        // Any other operation, such as adding or dropping a column or dropping a
                        // table, throws here. SQL Server Compact's generator writes SQL for those
                        // operations as well.
                        throw new NotSupportedException("SQLite stand-in: migration operation " + Operation.GetType().Name + " is not supported.");
                }
            }
            return Statements;
        }

        private static string CreateTableSql(CreateTableOperation CreateTable, IEnumerable<AddForeignKeyOperation> ForeignKeys)
        {
            var Lines = CreateTable.Columns.Select(ColumnSql).ToList();
            if (CreateTable.PrimaryKey != null && !CreateTable.Columns.Any(X => X.IsIdentity))
            {
                Lines.Add("PRIMARY KEY (" + ColumnList(CreateTable.PrimaryKey.Columns) + ")");
            }
            foreach (var ForeignKey in ForeignKeys)
            {
                Lines.Add(string.Format("FOREIGN KEY ({0}) REFERENCES [{1}] ({2}){3}", ColumnList(ForeignKey.DependentColumns), TableName(ForeignKey.PrincipalTable), ColumnList(ForeignKey.PrincipalColumns), ForeignKey.CascadeDelete ? " ON DELETE CASCADE" : ""));
            }
            return "CREATE TABLE [" + TableName(CreateTable.Name) + "] (\r\n    " + string.Join(",\r\n    ", Lines) + "\r\n)";
        }

        // An identity column must be INTEGER PRIMARY KEY to become SQLite's rowid.
        private static string ColumnSql(ColumnModel Column)
        {
            if (Column.IsIdentity)
            {
                return "[" + Column.Name + "] INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            return "[" + Column.Name + "] " + StoreType(Column) + (Column.IsNullable == false ? " NOT NULL" : "");
        }

        private static string StoreType(ColumnModel Column)
        {
            switch (Column.Type)
            {
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Binary: return "blob";
                case PrimitiveTypeKind.String: return Column.MaxLength.HasValue ? "nvarchar(" + Column.MaxLength + ")" : "nvarchar";
                default: return Column.Type.ToString().ToLowerInvariant();
            }
        }

        // Migration statements carry no parameters: their values are written into the SQL.
        private static string InlineParameters(DbCommand Command)
        {
            var Sql = Command.CommandText;
            foreach (var Parameter in Command.Parameters.Cast<DbParameter>().OrderByDescending(X => X.ParameterName.Length))
            {
                Sql = Sql.Replace(Parameter.ParameterName, Literal(Parameter.Value));
            }
            return Sql;
        }

        private static string Literal(object Value)
        {
            switch (Value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case string Text:
                    return "'" + Text.Replace("'", "''") + "'";
                case byte[] Bytes:
                    return "X'" + BitConverter.ToString(Bytes).Replace("-", "") + "'";
                default:
                    return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        private static string ColumnList(IEnumerable<string> Columns)
        {
            return string.Join(", ", Columns.Select(X => "[" + X + "]"));
        }

        // EF names tables "dbo.Name"; the SQLite provider's queries use the name without the schema.
        private static string TableName(string Name)
        {
            return Name.Substring(Name.IndexOf('.') + 1);
        }

        private static MigrationStatement Statement(string Sql)
        {
            return new MigrationStatement { Sql = Sql };
        }
    }
}
