// Stand-in for the Entity Framework 6 provider for PostgreSQL (EntityFramework6.Npgsql): writes the
// PostgreSQL statements for the migration operations that the program's migrations use. Indexes
// are named "<table>_<index>", because PostgreSQL wants index names unique in a schema. The
// program's migration chain adds some columns twice and drops some that were never added, so
// adding a column or index and dropping a column, index or constraint tolerate what is already
// there or already gone (IF [NOT] EXISTS).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace EntityFramework6.Npgsql
{
    public class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        private List<MigrationStatement> statements;

        /// <summary>
        /// Keys of the tables that the migration creates. A foreign key to one of them refers to the
        /// key it is created with, not to the key that the model snapshot gives the table later on.
        /// </summary>
        private Dictionary<string, IList<string>> createdTables;

        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            statements = new List<MigrationStatement>();
            createdTables = migrationOperations.OfType<CreateTableOperation>().Where(t => t.PrimaryKey != null).ToDictionary(t => t.Name, t => t.PrimaryKey.Columns);
            foreach (var operation in migrationOperations)
            {
                Generate(operation);
            }
            return statements;
        }

        private void Statement(string sql, bool suppressTransaction = false)
        {
            statements.Add(new MigrationStatement { Sql = sql, SuppressTransaction = suppressTransaction });
        }

        private static string Quote(string name)
        {
            return NpgsqlSqlGenerator.Quote(name);
        }

        private static string Schema(string table)
        {
            var dot = table.IndexOf('.');
            return dot < 0 ? "dbo" : table.Substring(0, dot);
        }

        private static string Name(string table)
        {
            var dot = table.IndexOf('.');
            return dot < 0 ? table : table.Substring(dot + 1);
        }

        private static string Table(string table)
        {
            return Quote(Schema(table)) + "." + Quote(Name(table));
        }

        private static string IndexName(string table, string index)
        {
            return NpgsqlSqlGenerator.ShortName(Name(table) + "_" + index);
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(Quote));
        }

        private void Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                    {
                        Statement("CREATE SCHEMA IF NOT EXISTS " + Quote(Schema(create.Name)));
                        var definitions = create.Columns.Select(c => Quote(c.Name) + " " + ColumnDefinition(c, true)).ToList();
                        if (create.PrimaryKey != null)
                        {
                            definitions.Add("CONSTRAINT " + Quote(NpgsqlSqlGenerator.ShortName(create.PrimaryKey.Name)) + " PRIMARY KEY (" + Columns(create.PrimaryKey.Columns) + ")");
                        }
                        Statement("CREATE TABLE " + Table(create.Name) + " (" + string.Join(", ", definitions) + ")");
                        break;
                    }
                case DropTableOperation drop:
                    Statement("DROP TABLE " + Table(drop.Name));
                    break;
                case RenameTableOperation rename:
                    Statement("ALTER TABLE " + Table(rename.Name) + " RENAME TO " + Quote(Name(rename.NewName)));
                    // The primary key keeps the name that its table has, as the later operations expect.
                    Statement("DO $$ BEGIN IF EXISTS (SELECT 1 FROM pg_constraint WHERE conname = '" + ("PK_" + rename.Name).Replace("'", "''") + "') THEN ALTER TABLE "
                        + Quote(Schema(rename.Name)) + "." + Quote(Name(rename.NewName)) + " RENAME CONSTRAINT " + Quote("PK_" + rename.Name) + " TO " + Quote("PK_" + Schema(rename.Name) + "." + Name(rename.NewName)) + "; END IF; END $$");
                    break;
                case AddColumnOperation add:
                    // For example, a required Int32 column with no default is added as int4
                    // DEFAULT 0 NOT NULL, so rows already in the table get 0, and that DEFAULT
                    // stays on the column afterwards. IF NOT EXISTS turns a second add of the same
                    // column into a no-op, even when the existing column has another type.
                    Statement("ALTER TABLE " + Table(add.Table) + " ADD COLUMN IF NOT EXISTS " + Quote(add.Column.Name) + " " + ColumnDefinition(add.Column, true, true));
                    break;
                case DropColumnOperation drop:
                    Statement("ALTER TABLE " + Table(drop.Table) + " DROP COLUMN IF EXISTS " + Quote(drop.Name));
                    break;
                case RenameColumnOperation rename:
                    Statement("ALTER TABLE " + Table(rename.Table) + " RENAME COLUMN " + Quote(rename.Name) + " TO " + Quote(rename.NewName));
                    break;
                case AlterColumnOperation alter:
                    {
                        var column = Quote(alter.Column.Name);
                        // Identity is left out because serial, smallserial and bigserial are only
                        // shorthand in CREATE TABLE and ADD COLUMN, not types that ALTER COLUMN
                        // TYPE accepts. An identity Int32 column is therefore altered to int4, and
                        // USING casts the values already stored.
                        var type = ColumnType(alter.Column, false);
                        var actions = new List<string>
                        {
                            "ALTER COLUMN " + column + " TYPE " + type + " USING " + column + "::" + type,
                            "ALTER COLUMN " + column + (alter.Column.IsNullable == false ? " SET NOT NULL" : " DROP NOT NULL"),
                        };
                        var defaultValue = DefaultValue(alter.Column, false);
                        actions.Add("ALTER COLUMN " + column + (defaultValue == null ? " DROP DEFAULT" : " SET DEFAULT " + defaultValue));
                        Statement("ALTER TABLE " + Table(alter.Table) + " " + string.Join(", ", actions));
                        break;
                    }
                case AddPrimaryKeyOperation primaryKey:
                    Statement("ALTER TABLE " + Table(primaryKey.Table) + " ADD CONSTRAINT " + Quote(NpgsqlSqlGenerator.ShortName(primaryKey.Name)) + " PRIMARY KEY (" + Columns(primaryKey.Columns) + ")");
                    break;
                case DropPrimaryKeyOperation primaryKey:
                    Statement("ALTER TABLE " + Table(primaryKey.Table) + " DROP CONSTRAINT IF EXISTS " + Quote(NpgsqlSqlGenerator.ShortName(primaryKey.Name)));
                    break;
                case AddForeignKeyOperation foreignKey:
                    Statement("ALTER TABLE " + Table(foreignKey.DependentTable) + " ADD CONSTRAINT " + Quote(NpgsqlSqlGenerator.ShortName(foreignKey.Name))
                        + " FOREIGN KEY (" + Columns(foreignKey.DependentColumns) + ") REFERENCES " + Table(foreignKey.PrincipalTable)
                        + " (" + Columns(createdTables.TryGetValue(foreignKey.PrincipalTable, out var key) ? key : foreignKey.PrincipalColumns) + ")" + (foreignKey.CascadeDelete ? " ON DELETE CASCADE" : ""));
                    break;
                case DropForeignKeyOperation foreignKey:
                    Statement("ALTER TABLE " + Table(foreignKey.DependentTable) + " DROP CONSTRAINT IF EXISTS " + Quote(NpgsqlSqlGenerator.ShortName(foreignKey.Name)));
                    break;
                case CreateIndexOperation index:
                    Statement("CREATE " + (index.IsUnique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS " + Quote(IndexName(index.Table, index.Name)) + " ON " + Table(index.Table) + " (" + Columns(index.Columns) + ")");
                    break;
                case DropIndexOperation index:
                    // DROP INDEX names no table, so the index is looked up in its table's schema
                    // under the same IndexName that CREATE INDEX gave it. For example, index
                    // IX_Code on dbo.Orders is built from Orders_IX_Code in schema dbo.
                    Statement("DROP INDEX IF EXISTS " + Quote(Schema(index.Table)) + "." + Quote(IndexName(index.Table, index.Name)));
                    break;
                case RenameIndexOperation index:
                    Statement("ALTER INDEX " + Quote(Schema(index.Table)) + "." + Quote(IndexName(index.Table, index.Name)) + " RENAME TO " + Quote(IndexName(index.Table, index.NewName)));
                    break;
                case SqlOperation sql:
                    Statement(sql.Sql, sql.SuppressTransaction);
                    break;
                case HistoryOperation history:
                    foreach (var tree in history.CommandTrees)
                    {
                        Statement(new NpgsqlSqlGenerator(true).Generate(tree));
                    }
                    break;
                default:
                    throw new NotSupportedException("Migration operation " + operation.GetType().Name + " is not supported.");
            }
        }

        private static string ColumnDefinition(ColumnModel column, bool allowIdentity, bool fillExistingRows = false)
        {
            var sql = ColumnType(column, allowIdentity);
            var defaultValue = DefaultValue(column, fillExistingRows);
            if (defaultValue != null)
            {
                sql += " DEFAULT " + defaultValue;
            }
            return sql + (column.IsNullable == false ? " NOT NULL" : " NULL");
        }

        /// <summary>The column's default; a required column added to a table with rows gets the CLR default.</summary>
        private static string DefaultValue(ColumnModel column, bool fillExistingRows)
        {
            if (column.DefaultValueSql != null) return column.DefaultValueSql;
            var value = column.DefaultValue;
            if (value == null && fillExistingRows && column.IsNullable == false && !column.IsIdentity)
            {
                value = column.ClrDefaultValue;
            }
            if (value == null) return null;
            switch (value)
            {
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset d: return "TIMESTAMPTZ '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture) + "'";
                case Guid g: return "'" + g + "'";
                case byte[] bytes: return "'\\x" + BitConverter.ToString(bytes).Replace("-", "") + "'";
                // For example, 90 minutes gives INTERVAL '5400 seconds', and fractions of a second
                // keep their decimals.
                case TimeSpan t: return "INTERVAL '" + t.TotalSeconds.ToString(CultureInfo.InvariantCulture) + " seconds'";
                case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        private static string ColumnType(ColumnModel column, bool allowIdentity)
        {
            if (!string.IsNullOrEmpty(column.StoreType))
            {
                return column.StoreType;
            }
            switch (column.Type)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return allowIdentity && column.IsIdentity ? "smallserial" : "int2";
                case PrimitiveTypeKind.Int32: return allowIdentity && column.IsIdentity ? "serial" : "int4";
                case PrimitiveTypeKind.Int64: return allowIdentity && column.IsIdentity ? "bigserial" : "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                // A decimal with no precision or scale becomes numeric(18,2), the same defaults
                // that the provider manifest gives numeric.
                case PrimitiveTypeKind.Decimal: return "numeric(" + (column.Precision ?? 18) + "," + (column.Scale ?? 2) + ")";
                case PrimitiveTypeKind.String:
                    if (column.MaxLength != null)
                    {
                        // MaxLength 10 gives char(10) when IsFixedLength is true and varchar(10)
                        // otherwise. With no MaxLength the column is text, fixed length or not.
                        return (column.IsFixedLength == true ? "char(" : "varchar(") + column.MaxLength + ")";
                    }
                    return "text";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Guid: return "uuid";
                default: throw new NotSupportedException("No PostgreSQL type for " + column.Type + ".");
            }
        }
    }
}
