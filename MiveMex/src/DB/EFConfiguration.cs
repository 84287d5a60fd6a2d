using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using MiveMex.DB.Extension;

namespace MiveMex.DB
{
    /// <summary>
    /// Entity Framework picks up this configuration class for the application context.
    /// </summary>
    public class EFConfiguration : DbConfiguration
    {
        public EFConfiguration()
        {
            RegistrarProvedor();
            SetProviderFactory(EntityFramework6.Npgsql.NpgsqlProviderServices.ProviderInvariantName, Npgsql.NpgsqlFactory.Instance);
            SetProviderServices(EntityFramework6.Npgsql.NpgsqlProviderServices.ProviderInvariantName, EntityFramework6.Npgsql.NpgsqlProviderServices.Instance);
            SetMigrationSqlGenerator(EntityFramework6.Npgsql.NpgsqlProviderServices.ProviderInvariantName, () => new EntityFramework6.Npgsql.NpgsqlMigrationSqlGenerator());
            // Registers the interceptor on every command the context runs.
            AddInterceptor(new QueryCancellationInterceptor());
        }

        /// <summary>
        /// Registra a fábrica do Npgsql em DbProviderFactories ("Npgsql"), que o IntegradorDbContext
        /// usa para abrir sua conexão; não há app.config que a declare.
        /// </summary>
        public static void RegistrarProvedor()
        {
            // A tabela de provedores é montada uma vez a partir da configuração; a linha do Npgsql
            // entra na tabela já carregada.
            System.Data.Common.DbProviderFactories.GetFactoryClasses();
            var tabela = (System.Data.DataTable)typeof(System.Data.Common.DbProviderFactories)
                .GetField("_providerTable", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            lock (tabela)
            {
                if (tabela.Select("InvariantName = 'Npgsql'").Length == 0)
                {
                    tabela.Rows.Add("Npgsql Data Provider", ".NET Data Provider for PostgreSQL", "Npgsql", typeof(Npgsql.NpgsqlFactory).AssemblyQualifiedName);
                }
            }
        }
    }
}
