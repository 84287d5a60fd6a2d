/*
 * Seeds an empty database with one condominium, block, unit, module, receptor and output, plus a
 * resident's card and a visitor's tag, then records one reading of each through
 * EventoController.Add. The same rows are then read back through EventoRepository in two ways. The
 * paged GetEventos query must order them newest first, count both and resolve names, unit, block
 * and type. The monitoring query must show both rows once the display rows written in the
 * background exist, so the test polls for them before reading.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Integrador.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using Xunit;

namespace Security.Tests.Controllers
{
    // Base própria (BancoVazio), uma classe da coleção de cada vez.
    [Collection("Banco de dados")]
    public class EventoControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        /// <summary>
        /// Duas leituras (o cartão de uma moradora e a tag de um visitante) entram pelo
        /// EventoController.Add: a tela de eventos as pagina da mais nova à mais antiga com o total e
        /// os nomes, e a tabela de exibição que o monitoramento lê ganha as duas linhas.
        /// </summary>
        [Fact]
        public void LeiturasGravadasSaoPaginadasEExibidas()
        {
            using (var db = new IntegradorDbContext())
            {
                // Every row here links to the others by number: unit 101 sits in block 10 of
                // condominium 1, and receptor 70 belongs to module 7 with output 1.
                db.Condominio.Add(new Condominio { condominio = 1, nome = "Residencial Aurora" });
                db.Bloco.Add(new Bloco { bloco = 10, condominio_id = 1, nome = "Bloco B", ativo = true });
                db.Unidade.Add(new Unidade { unidade = 101, bloco_id = 10, nome = "101", cond = 1, ativo = true });
                db.MoradorTipo.Add(new MoradorTipo { morador_tipo = 1, nome = "Proprietário", grupo = "MOR", ativo = true });
                db.DispositivoTipo.Add(new DispositivoTipo(3, "Cartão"));
                db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo(1, "Controladora", null));
                db.Modulo.Add(new Modulo { modulo = 7, condominio_id = 1, nome = "Portaria", ip = "127.0.0.1", modulo_tipo_id = 1, ativo = true, dt_insert = DateTime.Now });
                db.Receptor.Add(new Receptor { receptor = 70, modulo_id = 7, receptor_numero = 1, receptor_tipo = "R", nome = "Receptor 1", ativo = true });
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 700, receptor_id = 70, numero = 1, nome = "Portão", ativo = true });
                var helena = new Pessoa { condominio_id = 1, nome = "Helena Duarte", cpf = "12345678900", ativo = true, dt_insert = DateTime.Now };
                var visitante = new Visitante { condominio_id = 1, nome = "Igor Prado", documento = "998877", ultima_visita_unidade_id = 101, dt_insert = DateTime.Now };
                db.Pessoa.Add(helena);
                db.Visitante.Add(visitante);
                // Saved first so the person and the visitor get their generated id_local, which
                // the resident and the visitor's tag below point to.
                db.SaveChanges();
                var morador = new Morador { morador = 40, condominio_id = 1, pessoa_id_local = helena.id_local, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                db.Morador.Add(morador);
                db.SaveChanges();
                // The resident's card carries both the server numbers (dispositivo 4, morador 40)
                // and the local id, while the visitor's tag has only the local visitor id.
                db.Dispositivo.Add(new Dispositivo { dispositivo = 4, condominio_id = 1, tipo_id = 3, serial = "00A1B2C3", morador_id = 40, morador_id_local = morador.id_local, ativo = true, dt_insert = DateTime.Now });
                db.Dispositivo.Add(new Dispositivo { condominio_id = 1, tipo_id = 3, serial = "00D4E5F6", visitante_id_local = visitante.id_local, ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
            }

            EventoController.Add(1, null, 3, "00A1B2C3", 7, 1, "R", 1, new DateTime(2026, 3, 2, 8, 0, 0), false);
            // Five minutes after the card, so this tag reading is the newest event and the one the
            // first page must return.
            EventoController.Add(1, null, 3, "00D4E5F6", 7, 1, "R", 1, new DateTime(2026, 3, 2, 8, 5, 0), false);

            using (var db = new IntegradorDbContext())
            {
                var repositorio = new EventoRepository(db);
                // A page of size 1 holds only the 8:05 reading, while totalRegistros still counts
                // both events.
                var pagina = repositorio.GetEventos(0, 1, null, null, null, null, 70, null, null, -1, null, null, new int[0], true, null, null, null);
                Assert.Equal(2, pagina.totalRegistros);
                var visita = Assert.Single(pagina.listaEventos);
                // The visitor's name is reported in MoradorNome, and the unit name "101" comes
                // from the visitor's ultima_visita_unidade_id.
                Assert.Equal(new object[] { "Igor Prado", "Receptor 1 - Portão", "101", "perm_contact_calendar" }, new object[] { visita.MoradorNome, visita.SaidaNome, visita.VisitanteUnidadeNome, visita.TipoPessoaIcone });
                var seguinte = repositorio.GetEventos(1, 1, null, null, null, null, 70, null, null, -1, null, null, new int[0], true, null, null, null).listaEventos.Single();
                Assert.Equal(new object[] { "Helena Duarte", "00A1B2C3", "Bloco B", "Proprietário" }, new object[] { seguinte.MoradorNome, seguinte.DispositivoSerial, seguinte.BlocoNome, seguinte.TipoPessoaNome });
                // The older reading was inserted first, so it has the smaller IdLocal, which
                // matches the newest-first order.
                Assert.True(seguinte.IdLocal < visita.IdLocal);
                // A name filter with the block number 10 must find only the resident's reading,
                // the same event as page 1 above.
                Assert.Equal(seguinte.IdLocal, repositorio.GetEventos(0, 30, "Helena", null, 10, null, null, null, null, null, null, null, new int[0], true, null, null, null).listaEventos.Single().IdLocal);
            }

            // Cada evento gravado ganha a sua linha de exibição numa tarefa à parte.
            var relogio = Stopwatch.StartNew();
            using (var db = new IntegradorDbContext())
            {
                // Polls every 200 ms for up to 30 s; if the rows never arrive the loop ends and
                // the assertion below fails instead of hanging.
                while (db.EventoExibicao.Count() < 2 && relogio.Elapsed < TimeSpan.FromSeconds(30))
                    Thread.Sleep(200);
                var monitor = new EventoRepository(db).GetEventosMonitoramento(new int[0], new int[0]).listaEventos;
                // The monitoring list is newest first as well, so the visitor comes before the
                // resident.
                Assert.Equal(new[] { "Igor Prado", "Helena Duarte" }, monitor.Select(x => x.MoradorNome));
            }
        }
    }
}
