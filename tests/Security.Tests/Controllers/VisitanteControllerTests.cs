/*
 * Registers visitors through VisitanteController the way the screen does, on a base seeded by
 * CondominioDeTeste with the card device type, group 7 and visitor type 4 in condominium 1. The
 * shared Registrar helper runs the whole cycle: save the visitor, save a card, register access to
 * unit 101, wait for the entry event, register the exit, and check the stored rows after each
 * step. The second test repeats the access step with no operator logged in and only waits for the
 * entry event. Both tests set the Integrador and MiveMex condominium globals themselves, and the
 * entry event is polled for instead of read once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integrador.Controller;
using Integrador.View;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Security.Tests.DB;
using Security.Tests.Devices;
using Xunit;

namespace Security.Tests.Controllers
{
    /// <summary>
    /// Runs in the "Banco de dados" collection, so no other database test class runs alongside it.
    /// </summary>
    [Collection("Banco de dados")]
    public class VisitanteControllerTests : IClassFixture<BancoVazio>
    {
        /// <summary>
        /// O cadastro de visitante como a tela o faz: salvar o visitante (o mesmo documento, escrito de outro
        /// jeito, acha o mesmo cadastro), salvar seu cartão e registrar o acesso à unidade: a visita abre um
        /// destino e uma ocorrência, o cartão ganha o grupo do tipo de visitante e vale até o fim da visita, e a
        /// entrada fica como evento; a saída fecha destino, ocorrência e cartão.
        /// </summary>
        [Fact]
        public void VisitanteCadastradoTemVisitaRegistradaEEncerrada()
        {
            CondominioDeTeste.Semear(new[] { (int)TipoDispositivo.CARTAO });
            using (var db = new IntegradorDbContext())
            {
                db.Grupo.Add(new Grupo { grupo = 7, condominio_id = 1, nome = "Visitantes", ativo = true });
                db.VisitanteTipo.Add(new VisitanteTipo { visitante_tipo = 4, condominio_id = 1, grupo = 7, ativo = true });
                // Person 5 is the operator: logged in below and passed as the last argument of the
                // save and access calls in Registrar.
                db.Pessoa.Add(new Pessoa { pessoa = 5, condominio_id = 1, nome = "Porteiro", ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
            }
            // Integrador and MiveMex each keep their own condominium id; both are set to 1, with
            // no parent and only condominium 1 visible.
            Integrador.GlobalVariables.ID_CONDOMINIO = MiveMex.GlobalVariables.ID_CONDOMINIO = 1;
            Integrador.GlobalVariables.COND_PAI = null;
            MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };
            using (var db = new IntegradorDbContext())
                Integrador.GlobalVariables.PessoaLogada = db.Pessoa.Single(x => x.pessoa == 5);
            try
            {
                Registrar();
            }
            finally
            {
                // Cleared even when Registrar fails, so later tests do not run with an operator
                // logged in.
                Integrador.GlobalVariables.PessoaLogada = null;
            }
        }

        /// <summary>
        /// Sem operador logado, a entrada do visitante fica como evento da pessoa de registro automático,
        /// em vez de falhar depois de já ter aberto o destino e a ocorrência.
        /// </summary>
        [Fact]
        public void AcessoSemOperadorLogadoRegistraEntrada()
        {
            CondominioDeTeste.Semear(new[] { (int)TipoDispositivo.CARTAO });
            using (var db = new IntegradorDbContext())
            {
                // The class fixture's base is shared by both tests here, so group 7 and type 4 may
                // already exist; the guard avoids adding them twice.
                if (!db.VisitanteTipo.Any(x => x.visitante_tipo == 4))
                {
                    db.Grupo.Add(new Grupo { grupo = 7, condominio_id = 1, nome = "Visitantes", ativo = true });
                    db.VisitanteTipo.Add(new VisitanteTipo { visitante_tipo = 4, condominio_id = 1, grupo = 7, ativo = true });
                    db.SaveChanges();
                }
            }
            Integrador.GlobalVariables.ID_CONDOMINIO = MiveMex.GlobalVariables.ID_CONDOMINIO = 1;
            Integrador.GlobalVariables.COND_PAI = null;
            MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };
            // Set explicitly because the other test may have logged in person 5 on the same
            // statics.
            Integrador.GlobalVariables.PessoaLogada = null;
            var destino = new VisitanteHelper.BuscaDestinoItem { Tipo = VisitanteHelper.BuscaTipo.UNIDADE, Id = 101, Unidade = 101 };
            // Only the document type and number, the name and the destination are given; the last
            // argument, the operator in Registrar, is null here.
            var visitante = VisitanteController.SalvarRegistroVisitante(null, 4, "cpf", "987.654.321-00", null, null, "bia rocha", null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, destino, null, null);

            // The credential half of the result is not needed; the entry event must still tie the
            // visitor to this occurrence.
            var (ocorrencia, _) = VisitanteController.RegistrarAcesso(visitante.id_local, 4, destino, "Morador do 101", DateTime.Now, DateTime.Now.AddHours(4), null, null);

            // Polls the base for up to 10000 passed to WaitFor, failing if the entry event never
            // appears.
            Assert.True(StandInTcpDevice.WaitFor(() => { using (var db = new IntegradorDbContext()) return db.Evento.Any(x => x.tipo == (int)EventoTipoGeral.VISITANTE_ENTRADA && x.visitante_id_local == visitante.id_local && x.ocorrencia_id_local == ocorrencia.id_local); }, 10000));
        }

        private static void Registrar()
        {
            var destino = new VisitanteHelper.BuscaDestinoItem { Tipo = VisitanteHelper.BuscaTipo.UNIDADE, Id = 101, Unidade = 101 };

            // The local function fixes every field but the document, so two calls differ only in
            // how the document is written.
            Visitante Salvar(string documento) => VisitanteController.SalvarRegistroVisitante(null, 4, "cpf", documento, null, null, "  ana souza ", "Entregas SA", null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, "abc-1d23", null, null, destino, null, 5);

            var visitante = Salvar("123.456.789-00");
            Assert.Equal("Ana Souza", visitante.nome);
            // The document keeps only its digits: "123.456.789-00" is stored as "12345678900".
            Assert.Equal("12345678900", visitante.documento);
            // The plate is upper-cased and loses its dash: "abc-1d23" becomes "ABC1D23".
            Assert.Equal("ABC1D23", visitante.veiculo_placa);
            Assert.Equal(101, visitante.ultima_visita_unidade_id);
            // Saving again with the bare digits returns the same id_local, so the lookup matches
            // the normalised document rather than creating a second visitor.
            Assert.Equal(visitante.id_local, Salvar("12345678900").id_local);

            var cartao = VisitanteHelper.SalvarDispositivo(visitante, null, null, (int)TipoDispositivo.CARTAO, "00C0FFEE", "00C0FFEE", null, null, null, false, null, 5);
            // The end time is captured once so the card's dt_fim can be compared with the exact
            // value passed to RegistrarAcesso.
            var fim = DateTime.Now.AddHours(4);
            var (ocorrencia, credencial) = VisitanteController.RegistrarAcesso(visitante.id_local, 4, destino, "Morador do 101", DateTime.Now, fim, null, 5);

            // The credential of the access is the card saved just before, not a new device.
            Assert.Equal(cartao.id_local, credencial.id_local);
            using (var db = new IntegradorDbContext())
            {
                var visita = db.VisitanteDestino.Single(x => x.visitante_id_local == visitante.id_local);
                Assert.Equal(101, visita.destino_unidade_id);
                Assert.False(visita.finalizada);
                Assert.Equal(101, db.Ocorrencia.Single(x => x.id_local == ocorrencia.id_local).unidade_id);
                var gravado = db.Dispositivo.Single(x => x.id_local == cartao.id_local);
                Assert.Equal(7, gravado.grupo_id);
                // Compared within one second rather than exactly.
                Assert.Equal(fim, gravado.dt_fim.Value, TimeSpan.FromSeconds(1));
            }
            Assert.True(StandInTcpDevice.WaitFor(() => { using (var db = new IntegradorDbContext()) return db.Evento.Any(x => x.tipo == (int)EventoTipoGeral.VISITANTE_ENTRADA && x.visitante_id_local == visitante.id_local && x.ocorrencia_id_local == ocorrencia.id_local); }, 10000));

            // The exit also runs with operator 5.
            VisitanteController.RegistrarSaida(visitante.id_local, 5);

            using (var db = new IntegradorDbContext())
            {
                Assert.True(db.VisitanteDestino.Single(x => x.visitante_id_local == visitante.id_local).finalizada);
                Assert.NotNull(db.Ocorrencia.Single(x => x.id_local == ocorrencia.id_local).dt_saida);
                // Closing the card moves its dt_fim to a moment no later than now, so it no longer
                // runs until the planned end.
                Assert.True(db.Dispositivo.Single(x => x.id_local == cartao.id_local).dt_fim <= DateTime.Now);
                Assert.True(db.Visitante.Single(x => x.id_local == visitante.id_local).ult_visita_finalizada);
            }
        }
    }
}
