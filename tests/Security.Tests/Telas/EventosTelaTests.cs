using System;
using System.Linq;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using Xunit;

namespace Security.Tests.Telas
{
    // Tela de eventos: a consulta que EventoExibicao.CarregarEventos faz com os valores dos combos.
    [Collection("Banco de dados")]
    public class EventosTelaTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        /// <summary>
        /// Os itens em branco dos combos de bloco, unidade, receptor, saída e módulo valem 0 (e o de
        /// tipo de dispositivo -1): não filtram; um receptor escolhido filtra.
        /// </summary>
        [Fact]
        public void CombosEmBrancoNaoFiltram()
        {
            using (var db = new IntegradorDbContext())
            {
                db.Evento.Add(new Evento { tipo = 1, dispositivo_tipo = 3, serial = "00A1B2C3", modulo = 7, receptor_id = 70, receptor_saida_id = 700, data = new DateTime(2026, 3, 2, 8, 0, 0) });
                db.Evento.Add(new Evento { tipo = 1, dispositivo_tipo = 6, serial = "00D4E5F6", modulo = 8, receptor_id = 80, receptor_saida_id = 800, data = new DateTime(2026, 3, 2, 8, 5, 0) });
                db.SaveChanges();

                var repositorio = new EventoRepository(db);
                var dia = new DateTime(2026, 3, 2);
                var emBranco = repositorio.GetEventos(0, 30, "", "", 0, 0, 0, 0, 0, -1, dia, dia.AddDays(1).AddTicks(-1), new int[0], true, null, null, null);
                Assert.Equal(new[] { "00D4E5F6", "00A1B2C3" }, emBranco.listaEventos.Select(x => x.EventoSerial));
                Assert.Equal(2, emBranco.totalRegistros);
                var receptor = repositorio.GetEventos(0, 30, "", "", 0, 0, 80, 0, 0, -1, dia, dia.AddDays(1).AddTicks(-1), new int[0], true, null, null, null);
                Assert.Equal("00D4E5F6", receptor.listaEventos.Single().EventoSerial);
            }
        }
    }
}
