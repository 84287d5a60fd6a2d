using System;
using System.Linq;
using System.Threading;
using Integrador.Controller;
using Integrador.View;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Xunit;
using IntegradorGlobal = Integrador.GlobalVariables;
using SerialDispositivo = Integrador.Utility.Dispositivo;

namespace Security.Tests.Telas
{
    // Telas de credencial (NovoDispositivo do morador, CredencialControl do visitante): o serial
    // convertido como o método de entrada escolhido pede e a fila da credencial para os módulos.
    [Collection("Banco de dados")]
    public class CredencialTelaTests : IClassFixture<Security.Tests.DB.BancoVazio>, IDisposable
    {
        private readonly CartaoTipo cartaoTipo = IntegradorGlobal.CARTAO_TIPO;

        public CredencialTelaTests()
        {
            IntegradorGlobal.CARTAO_TIPO = CartaoTipo.Linear;
        }

        public void Dispose()
        {
            IntegradorGlobal.CARTAO_TIPO = cartaoTipo;
        }

        /// <summary>
        /// Os combos de método de entrada dão 1 entrada manual e 2 leitora: o número Wiegand lido
        /// pela leitora é convertido, o digitado fica como foi digitado.
        /// </summary>
        [Fact]
        public void MetodoEntradaSegueOsValoresDosCombos()
        {
            Assert.Equal("7bb26e", SerialDispositivo.GetSerial(TipoDispositivo.CARTAO, "12345678", EquipamentoFabricante.Intelbras, EquipamentoFabricante.Intelbras, (MetodoEntradaDispositivo)int.Parse("2")));
            Assert.Equal("12345678", SerialDispositivo.GetSerial(TipoDispositivo.CARTAO, "12345678", EquipamentoFabricante.Intelbras, EquipamentoFabricante.Intelbras, (MetodoEntradaDispositivo)int.Parse("1")));
        }

        /// <summary>
        /// O cartão que NovoDispositivo.BtSalvar_Click grava para um morador, com o serial convertido
        /// para o equipamento do grupo, entra na fila ("I", pendente) do módulo cuja saída deixa o
        /// grupo passar, antes da escrita.
        /// </summary>
        [Fact]
        public void CartaoDoMoradorEntraNaFilaDoModuloDoGrupo()
        {
            int dispositivoIdLocal;
            Security.Tests.DB.CondominioDeTeste.Semear(new[] { 3 }, 40);
            using (var db = new IntegradorDbContext())
            {
                var modulo = new Modulo { modulo = 9, condominio_id = 1, nome = "Portão", ip = "127.0.0.1", modulo_tipo_id = 40, ativo = true, dt_insert = DateTime.Now };
                db.Modulo.Add(modulo);
                db.Grupo.Add(new Grupo { grupo = 5, condominio_id = 1, nome = "Moradores", equipamento_fabricante = (int)EquipamentoFabricante.Control, cadastradora_fabricante = (int)EquipamentoFabricante.Control, ativo = true });
                db.SaveChanges();
                db.Receptor.Add(new Receptor(90, 9, modulo.id_local, "R", 1, "Receptor 1", true));
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 900, receptor_id = 90, numero = 1, nome = "Portão", ativo = true });
                db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 1, receptor_saida_id = 900, grupo_id = 5 });
                var morador = new Morador { morador = 40, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                db.Morador.Add(morador);
                db.SaveChanges();

                var serial = SerialDispositivo.GetSerial(TipoDispositivo.CARTAO, "255", EquipamentoFabricante.Control, EquipamentoFabricante.Control, MetodoEntradaDispositivo.MANUAL);
                var cartao = new Dispositivo { ativo = true, dt_insert = DateTime.Now, condominio_id = 1, morador_id_local = morador.id_local, morador_id = 40, unidade_id = 101, tipo_id = 3, grupo_id = 5, serial = serial, serial_exibicao = "255" };
                db.Dispositivo.Add(cartao);
                db.SaveChanges();
                dispositivoIdLocal = cartao.id_local;
            }

            DispositivoController.GerenciarDispositivoModulo(dispositivoIdLocal, false);

            using (var db = new IntegradorDbContext())
            {
                var entrada = db.DispositivoModulo.Single(x => x.dispositivo_id_local == dispositivoIdLocal);
                Assert.Equal(new object[] { 9, "I", (int)DispositivoModuloStatus.PENDENTE, "FF" }, new object[] { entrada.modulo_id, entrada.ultima_operacao, entrada.status, db.Dispositivo.Single(x => x.id_local == dispositivoIdLocal).serial });
            }
        }

        /// <summary>
        /// O cartão que CredencialControl salva para um visitante com a validade que a tela pôs ao abrir
        /// (agora, um instante antes de salvar) é gravado com ela; uma validade de ontem é recusada.
        /// </summary>
        [Fact]
        public void CartaoDoVisitanteComValidadeDeHojeEhGravado()
        {
            Security.Tests.DB.CondominioDeTeste.Semear(new[] { 3 }, 40);
            Visitante visitante;
            using (var db = new IntegradorDbContext())
            {
                db.Grupo.Add(new Grupo { grupo = 7, condominio_id = 1, nome = "Visitantes", ativo = true });
                db.VisitanteTipo.Add(new VisitanteTipo { visitante_tipo = 4, condominio_id = 1, grupo = 7, ativo = true });
                visitante = new Visitante { nome = "Ana", nome_busca = "ana", condominio_id = 1, visitante_tipo_id = 4 };
                db.Visitante.Add(visitante);
                db.SaveChanges();
            }
            IntegradorGlobal.ID_CONDOMINIO = MiveMex.GlobalVariables.ID_CONDOMINIO = 1;
            IntegradorGlobal.COND_PAI = null;

            var validade = DateTime.Now;
            Thread.Sleep(50);
            var cartao = VisitanteHelper.SalvarDispositivo(visitante, null, validade, (int)TipoDispositivo.CARTAO, "00C0FFEE", "00C0FFEE", null, null, null, false, null, null);

            using (var db = new IntegradorDbContext())
                Assert.Equal(validade, db.Dispositivo.Single(x => x.id_local == cartao.id_local).dt_fim.Value, TimeSpan.FromSeconds(1));
            Assert.Throws<Integrador.Utility.ValidationException>(() => VisitanteHelper.SalvarDispositivo(visitante, null, DateTime.Today.AddSeconds(-1), (int)TipoDispositivo.CARTAO, "00C0FFEE", "00C0FFEE", null, null, null, false, null, null));
        }
    }
}
