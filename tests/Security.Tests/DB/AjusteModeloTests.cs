using System;
using System.Data.Entity.Migrations;
using System.Linq;
using MiveMex.DB;
using Npgsql;
using Xunit;

namespace Security.Tests.DB
{
    [Collection("Banco de dados")]
    public class AjusteModeloTests : IClassFixture<BancoVazio>
    {
        /// <summary>
        /// A configuração das migrações do programa sem a semente, que lê o modelo atual: leva a base a uma
        /// migração intermediária.
        /// </summary>
        private class SemSemente : MiveMex.Migrations.Configuration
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

        public AjusteModeloTests(BancoVazio banco)
        {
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
            using (var db = new IntegradorDbContext())
            {
                var conexao = (NpgsqlConnection)db.Database.Connection;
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
