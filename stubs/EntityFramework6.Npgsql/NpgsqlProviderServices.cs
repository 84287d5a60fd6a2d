// Stand-in for the Entity Framework 6 provider for PostgreSQL (EntityFramework6.Npgsql), which no
// registry here serves: the provider services that Entity Framework asks for commands, the
// manifest and the database's creation, on the served Npgsql ADO.NET provider.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using global::Npgsql;
using NpgsqlTypes;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Builds each Entity Framework command by running a fresh NpgsqlSqlGenerator over the tree,
    /// then adding the tree's declared parameters with no value, followed by the constants that the
    /// generator pulled out of insert, update and delete trees. Each parameter is typed by mapping
    /// its primitive kind to an Npgsql type, and a non-primitive type falls back to integer.
    /// Checking, creating and deleting the database run on a separate unpooled connection to the
    /// server's postgres database, with the target name quoted by the generator's Quote. The
    /// manifest token is fixed and ignores the connection, and creation scripts are not supported.
    /// </summary>
    public class NpgsqlProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "Npgsql";

        public static readonly NpgsqlProviderServices Instance = new NpgsqlProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(CreateCommand(commandTree));
        }

        internal static NpgsqlCommand CreateCommand(DbCommandTree commandTree)
        {
            var generator = new NpgsqlSqlGenerator();
            var command = new NpgsqlCommand(generator.Generate(commandTree));
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(CreateParameter(parameter.Key, parameter.Value, null));
            }
            for (var i = 0; i < generator.DmlParameters.Count; i++)
            {
                var item = generator.DmlParameters[i];
                command.Parameters.Add(CreateParameter(item.Key, generator.DmlParameterTypes[i], item.Value ?? DBNull.Value));
            }
            return command;
        }

        private static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            var parameter = new NpgsqlParameter { ParameterName = name, Value = value };
            var kind = type.EdmType is PrimitiveType primitive ? primitive.PrimitiveTypeKind : PrimitiveTypeKind.Int32;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: parameter.NpgsqlDbType = NpgsqlDbType.Boolean; break;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: parameter.NpgsqlDbType = NpgsqlDbType.Smallint; break;
                case PrimitiveTypeKind.Int32: parameter.NpgsqlDbType = NpgsqlDbType.Integer; break;
                case PrimitiveTypeKind.Int64: parameter.NpgsqlDbType = NpgsqlDbType.Bigint; break;
                case PrimitiveTypeKind.Single: parameter.NpgsqlDbType = NpgsqlDbType.Real; break;
                case PrimitiveTypeKind.Double: parameter.NpgsqlDbType = NpgsqlDbType.Double; break;
                case PrimitiveTypeKind.Decimal: parameter.NpgsqlDbType = NpgsqlDbType.Numeric; break;
                case PrimitiveTypeKind.String: parameter.NpgsqlDbType = NpgsqlDbType.Text; break;
                case PrimitiveTypeKind.Binary: parameter.NpgsqlDbType = NpgsqlDbType.Bytea; break;
                case PrimitiveTypeKind.DateTime: parameter.NpgsqlDbType = NpgsqlDbType.Timestamp; break;
                case PrimitiveTypeKind.DateTimeOffset: parameter.NpgsqlDbType = NpgsqlDbType.TimestampTz; break;
                case PrimitiveTypeKind.Time: parameter.NpgsqlDbType = NpgsqlDbType.Interval; break;
                case PrimitiveTypeKind.Guid: parameter.NpgsqlDbType = NpgsqlDbType.Uuid; break;
            }
            return parameter;
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            // Byte and SByte travel as smallint, the column type that the manifest gives them.
            if (value is byte b) value = (short)b;
            else if (value is sbyte sb) value = (short)sb;
            parameter.Value = value ?? DBNull.Value;
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return NpgsqlProviderManifest.ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        /// <summary>The same server with the maintenance database "postgres", to create or drop another one.</summary>
        private static NpgsqlConnection MaintenanceConnection(DbConnection connection, out string database)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            database = builder.Database;
            builder.Database = "postgres";
            builder.Pooling = false;
            var maintenance = new NpgsqlConnection(builder.ConnectionString);
            maintenance.Open();
            return maintenance;
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var maintenance = MaintenanceConnection(connection, out var database))
            using (var command = new NpgsqlCommand("SELECT COUNT(*) FROM pg_database WHERE datname = @name", maintenance))
            {
                command.Parameters.AddWithValue("name", database);
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var maintenance = MaintenanceConnection(connection, out var database))
            using (var command = new NpgsqlCommand("CREATE DATABASE " + NpgsqlSqlGenerator.Quote(database), maintenance))
            {
                command.ExecuteNonQuery();
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearAllPools();
            using (var maintenance = MaintenanceConnection(connection, out var database))
            using (var command = new NpgsqlCommand("DROP DATABASE IF EXISTS " + NpgsqlSqlGenerator.Quote(database), maintenance))
            {
                command.ExecuteNonQuery();
            }
        }

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            throw new NotSupportedException("The schema is created by the migrations.");
        }
    }
}
