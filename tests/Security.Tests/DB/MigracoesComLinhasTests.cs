using System.Data.Entity.Migrations;
using Npgsql;
using Xunit;

namespace Security.Tests.DB
{
    [Collection("Banco de dados")]
    public class MigracoesComLinhasTests : IClassFixture<BancoTravado>
    {
        private readonly BancoTravado banco;

        public MigracoesComLinhasTests(BancoTravado banco)
        {
            this.banco = banco;
        }

        private object Executar(string sql)
        {
            using (var conexao = new NpgsqlConnection(banco.ConnectionString(banco.Database)))
            using (var comando = new NpgsqlCommand(sql, conexao))
            {
                conexao.Open();
                return comando.ExecuteScalar();
            }
        }

        /// <summary>
        /// Uma base que já tem veículos, módulos e eventos é migrada: as novas chaves dos veículos e do módulo
        /// ficam nulas (sem um 0 que nenhum morador ou receptor tem) e cada evento recebe o condomínio do seu
        /// módulo, 0 sem módulo, mesmo sem nenhum condomínio gravado.
        /// </summary>
        [Fact]
        public void MigracoesGuardamLinhasExistentes()
        {
            var migrador = new DbMigrator(new AjusteModeloTests.SemSemente());
            migrador.Update("202007312027585_MergeCodBarras");
            Executar("INSERT INTO dbo.\"VeiculoTipo\" (tipo) VALUES (1)");
            Executar("INSERT INTO dbo.\"Veiculo\" (tipo_id, autorizado, ultima_alteracao, atualizado) VALUES (1, TRUE, now(), FALSE)");
            migrador.Update("202009021439501_Proprietario_Veiculo");
            Assert.Equal(0L, Executar("SELECT count(*) FROM dbo.\"Veiculo\" WHERE proprietario_morador_id IS NOT NULL OR proprietario_morador_id_local IS NOT NULL OR \"Morador_id_local\" IS NOT NULL"));

            migrador.Update("202010201845520_Grupo_Antipassback");
            Executar("INSERT INTO dbo.\"Modulo\" (modulo, porta, ativo, dispositivo_por_leitora) VALUES (1, 0, TRUE, FALSE)");
            migrador.Update("202010211939225_Modulo_ReceptorSaidaImpressao");
            Assert.Equal(0L, Executar("SELECT count(*) FROM dbo.\"Modulo\" WHERE receptor_saida_impressao_id IS NOT NULL"));

            // Sem condomínio, RelacaoCondominio não acharia um para os veículos e o módulo.
            Executar("DELETE FROM dbo.\"Veiculo\"; DELETE FROM dbo.\"Modulo\"");
            migrador.Update("202405291349539_CondominioRelacionado");
            Executar("INSERT INTO dbo.\"Modulo\" (modulo, porta, ativo, dispositivo_por_leitora, condominio_id) VALUES (1, 0, TRUE, FALSE, 7), (2, 0, TRUE, FALSE, 8)");
            Executar("INSERT INTO dbo.\"EventoExibicao\" (\"IdLocal\", \"Modulo\", \"TipoPessoa\", \"Data\") VALUES (1, 1, 0, now()), (2, 2, 0, now()), (3, NULL, 0, now())");
            migrador.Update("202405291730089_EventoExibicao__CondominioId");
            Assert.Equal("7,8,0", Executar("SELECT string_agg(\"CondominioId\"::text, ',' ORDER BY \"IdLocal\") FROM dbo.\"EventoExibicao\""));
        }
    }
}
