using System;
using System.Data.Entity.Migrations;
using System.Linq;
using MiveMex.DB;
using Npgsql;
using Xunit;

namespace Security.Tests.DB
{
    /// <summary>
    /// A base do teste nasce com o lock de migração do programa (IntegradorInitializer) tomado: uma tarefa de
    /// outro teste que ainda grave log a migraria até a última versão junto com a migração intermediária.
    /// </summary>
    public sealed class BancoTravado : BancoVazio
    {
        public readonly NpgsqlConnection Trava;

        public BancoTravado() : base(false)
        {
            Trava = new NpgsqlConnection(ConnectionString(Database));
            Trava.Open();
            using (var comando = new NpgsqlCommand("SELECT pg_advisory_lock(774411001)", Trava))
            {
                comando.ExecuteNonQuery();
            }
            MiveMex.GlobalVariables.CONNECTION_STRING_PATH = Caminho;
        }
    }

    [Collection("Banco de dados")]
    public class AjusteModeloTests : IClassFixture<BancoTravado>
    {
        /// <summary>
        /// A configuração das migrações do programa sem a semente, que lê o modelo atual: leva a base a uma
        /// migração intermediária.
        /// </summary>
        internal class SemSemente : MiveMex.Migrations.Configuration
        {
            public SemSemente()
            {
                MigrationsAssembly = typeof(MiveMex.Migrations.Configuration).Assembly;
                MigrationsNamespace = "MiveMex.Migrations";
            }

            protected override void Seed(IntegradorDbContext context)
            {
            }
        }

        private readonly BancoTravado banco;

        public AjusteModeloTests(BancoTravado banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// Uma base na migração anterior a AjusteModelo, com uma autorização de acesso gravada: o inicializador
        /// do programa a migra, a autorização guarda o número (então texto, agora inteiro) e as chaves que o
        /// modelo declara únicas têm índice único.
        /// </summary>
        [Fact]
        public void AjusteModeloGuardaValoresEIndicesUnicosDoModelo()
        {
            new DbMigrator(new SemSemente()).Update("202610071738224_entrega_Encomenda");
            using (var conexao = new NpgsqlConnection(banco.ConnectionString(banco.Database)))
            {
                conexao.Open();
                using (var comando = new NpgsqlCommand("INSERT INTO dbo.\"AutorizacaoAcesso\" (id, atualizado, ultima_alteracao, autorizacao_acesso) VALUES (@id, @atualizado, @alteracao, @autorizacao)", conexao))
                {
                    comando.Parameters.AddWithValue("id", 1);
                    comando.Parameters.AddWithValue("atualizado", 0);
                    comando.Parameters.AddWithValue("alteracao", DateTime.Now);
                    comando.Parameters.AddWithValue("autorizacao", "42");
                    comando.ExecuteNonQuery();
                }
            }

            banco.Trava.Close();
            using (var db = new IntegradorDbContext())
            {
                db.Database.Initialize(false);
                Assert.Equal(42, db.AutorizacaoAcesso.Single().autorizacao_acesso);
                var unicos = db.Database.SqlQuery<string>("SELECT indexname::text FROM pg_indexes WHERE schemaname = 'dbo' AND indexdef LIKE 'CREATE UNIQUE INDEX%'").ToList();
                Assert.Empty(new[] { "AutorizacaoAcesso_IX_autorizacao_acesso", "EntregaEtiqueta_IX_entregas_etiqueta", "Passagem_IX_passagem", "ZonaTempo_IX_zona_tempo" }.Except(unicos));
            }
        }
    }
}
