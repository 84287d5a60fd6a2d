using Integrador.Controller;
using Integrador.View;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using DispositivoModuloStatus = MiveMex.Enumeration.DispositivoModuloStatus;

namespace Security.Tests.Telas
{
    // Visitor screens (visit to a common area, the visitor list, the totem's release) through the helpers and the
    // repository their handlers call, on an empty database of their own.
    [Collection("Banco de dados")]
    public class VisitantesTelaTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        private const int CONDOMINIO = 1, UNIDADE = 101, AREA_SALAO = 5, AREA_CHURRASQUEIRA = 6, TIPO_CONVIDADO = 3;

        public VisitantesTelaTests(Security.Tests.DB.BancoVazio banco)
        {
            Integrador.GlobalVariables.ID_CONDOMINIO = CONDOMINIO;
            using (var db = new IntegradorDbContext())
            {
                db.Database.Initialize(false);
                if (db.Condominio.Any())
                    return;
                db.Condominio.Add(new Condominio { condominio = CONDOMINIO, nome = "Residencial Teste" });
                db.CondominioRelacionado.Add(new CondominioRelacionado(CONDOMINIO, "Residencial Teste", "RT", null, false, true));
                db.Bloco.Add(new Bloco { bloco = 10, condominio_id = CONDOMINIO, nome = "A1", ativo = true });
                db.Unidade.Add(new Unidade { unidade = UNIDADE, bloco_id = 10, nome = "101", cond = CONDOMINIO, ativo = true, tipo = 1 });
                db.Area.Add(new Area { area = AREA_SALAO, cond = CONDOMINIO, nome = "Salão de festas", ativo = true, periodo_tipo = 1, num_max_convidados = 2 });
                db.Area.Add(new Area { area = AREA_CHURRASQUEIRA, cond = CONDOMINIO, nome = "Churrasqueira", ativo = true, periodo_tipo = 1 });
                db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = 7 });
                db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo { modulo_tipo = 101 });
                db.Modulo.Add(new Modulo { modulo = 71, condominio_id = CONDOMINIO, nome = "MIP portaria", ip = "127.0.0.1", porta = 1, modulo_tipo_id = 101, ativo = true });
                db.SaveChanges();
            }
        }

        private static Visitante Visitante(IntegradorDbContext db, string nome)
        {
            var visitante = new Visitante { nome = nome, nome_busca = nome.ToLower(), condominio_id = CONDOMINIO, visitante_tipo_id = TIPO_CONVIDADO, ativo = true, dt_insert = DateTime.Now };
            db.Visitante.Add(visitante);
            db.SaveChanges();
            return visitante;
        }

        private static void Visita(IntegradorDbContext db, Visitante visitante, int? area, int? reserva, bool finalizada)
        {
            db.VisitanteDestino.Add(new VisitanteDestino { visitante_id_local = visitante.id_local, destino_area_id = area, destino_unidade_id = UNIDADE, reserva_id = reserva, finalizada = finalizada, dt_ini = DateTime.Now, dt_insert = DateTime.Now });
            db.SaveChanges();
        }

        // NovaVisita / registering a guest of a booking: the booking's cap counts the guests of this booking still inside,
        // not the guests of the unit's earlier bookings nor the ones that already left.
        [Fact]
        public void LimiteDaReservaContaSoOsConvidadosDentroDela()
        {
            using (var db = new IntegradorDbContext())
            {
                db.Reserva.Add(new Reserva { reserva = 900, cond = CONDOMINIO, area = AREA_SALAO, unidade_id = UNIDADE, dt_inicio = DateTime.Now.AddDays(-30), dt_fim = DateTime.Now.AddDays(-30).AddHours(6), ativo = true });
                db.Reserva.Add(new Reserva { reserva = 901, cond = CONDOMINIO, area = AREA_SALAO, unidade_id = UNIDADE, dt_inicio = DateTime.Now.AddHours(-1), dt_fim = DateTime.Now.AddHours(5), ativo = true });
                db.SaveChanges();
                Visita(db, Visitante(db, "Antigo 1"), AREA_SALAO, 900, true);
                Visita(db, Visitante(db, "Antigo 2"), AREA_SALAO, 900, true);
                Visita(db, Visitante(db, "Saiu"), AREA_SALAO, 901, true);
                Visita(db, Visitante(db, "Presente"), AREA_SALAO, 901, false);
            }

            Assert.Equal("1", VisitanteHelper.ValidarLimiteArea(AREA_SALAO, 901, TIPO_CONVIDADO, UNIDADE, DateTime.Now.AddHours(5)));
        }

        // A booked area with no guest cap set admits guests without limit, as a cap of zero does.
        [Fact]
        public void ReservaDeAreaSemLimiteDeConvidadosEIlimitada()
        {
            Assert.Equal("Ilimitado", VisitanteHelper.ValidarLimiteArea(AREA_CHURRASQUEIRA, 902, TIPO_CONVIDADO, UNIDADE, DateTime.Now.AddHours(5)));
        }

        // Visitor list (ListaVisitantes): an area chosen in the Destino search finds the visitors whose visit is to that
        // area, and only them.
        [Fact]
        public void FiltroDeAreaAchaOVisitanteDaVisitaAArea()
        {
            using (var db = new IntegradorDbContext())
            {
                var carla = Visitante(db, "Carla Area");
                var davi = Visitante(db, "Davi Area");
                Visita(db, carla, AREA_CHURRASQUEIRA, null, false);
                Visita(db, davi, null, null, false);
                foreach (var visitante in new[] { carla, davi })
                    db.Dispositivo.Add(new Dispositivo { condominio_id = CONDOMINIO, tipo_id = 7, senha = "55" + visitante.id_local, visitante_id_local = visitante.id_local, unidade_id = UNIDADE, ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
            }
            // the start-up loads the visible condominiums, by which the query filters
            SetUpController.ExecutarPrimeirosPassos();

            using (var db = new IntegradorDbContext())
            {
                var linhas = VisitanteRepository.QueryControleAcesso(db, CONDOMINIO, null, null, null, null, null, null, null, false, false, null, null, null, AREA_CHURRASQUEIRA, null, false).ToList();
                Assert.Equal("Carla Area", Assert.Single(linhas).Nome);
            }
        }

        // Releasing a visitor (totem, registration): the credentials of the visitor's ended authorizations are queued for
        // deletion ("D", pending) on the module that holds them.
        [Fact]
        public void EncerrarAutorizacaoEnfileiraAExclusaoNoModulo()
        {
            int credencial, visitanteId;
            using (var db = new IntegradorDbContext())
            {
                var visitante = Visitante(db, "Eva Autorizada");
                var autorizacao = new AutorizacaoAcesso { condominio_id = CONDOMINIO, unidade_id = UNIDADE, nome = "Eva Autorizada", visitante_id_local = visitante.id_local, visitante_tipo_id = TIPO_CONVIDADO, ativo = true, dthora = DateTime.Now };
                db.AutorizacaoAcesso.Add(autorizacao);
                db.SaveChanges();
                var dispositivo = new Dispositivo { condominio_id = CONDOMINIO, tipo_id = 7, senha = "7788", visitante_id_local = visitante.id_local, autorizacao_acesso_id_local = autorizacao.id_local, ativo = true, dt_insert = DateTime.Now };
                db.Dispositivo.Add(dispositivo);
                db.SaveChanges();
                credencial = dispositivo.id_local;
                visitanteId = visitante.id_local;
            }
            // written earlier on the module
            DispositivoController.GerenciarDispositivoModulo(credencial, false, null, new List<int> { 71 });
            using (var db = new IntegradorDbContext())
            {
                var entrada = db.DispositivoModulo.Single(x => x.dispositivo_id_local == credencial);
                entrada.status = (int)DispositivoModuloStatus.PROCESSADO;
                entrada.salvo_modulo = true;
                db.SaveChanges();
            }

            VisitanteHelper.EncerrarDispAutVisitante(visitanteId);

            using (var db = new IntegradorDbContext())
            {
                Assert.False(db.Dispositivo.Single(x => x.id_local == credencial).ativo);
                var entrada = db.DispositivoModulo.Single(x => x.dispositivo_id_local == credencial);
                Assert.Equal(("D", (int)DispositivoModuloStatus.PENDENTE, 71), (entrada.ultima_operacao, entrada.status, entrada.modulo_id));
            }
        }

        // Visitor-type validity (NovoVisitante, NovaVisita): only the group's time zones that cover the start day count,
        // so a later zone of other weekdays does not give the pass its end.
        [Fact]
        public void ValidadeUsaSoAZonaDoDiaDoInicio()
        {
            var inicio = DateTime.Today.AddHours(9);
            var dias = Enumerable.Range(0, 7).Select(d => d != (int)inicio.DayOfWeek).ToArray();
            using (var db = new IntegradorDbContext())
            {
                db.Grupo.Add(new Grupo { grupo = 40, condominio_id = CONDOMINIO, nome = "Visitantes", visitante = true, ativo = true });
                db.ZonaTempo.Add(new ZonaTempo(null, CONDOMINIO, 40, null, null, null, null, null, TimeSpan.FromHours(8), TimeSpan.FromHours(18), true, true, true, true, true, true, true, false, true, null, DateTime.Now, null, true, null, null, null, null));
                db.SaveChanges();
                db.ZonaTempo.Add(new ZonaTempo(null, CONDOMINIO, 40, null, null, null, null, null, TimeSpan.FromHours(8), TimeSpan.FromHours(22), dias[0], dias[1], dias[2], dias[3], dias[4], dias[5], dias[6], false, true, null, DateTime.Now, null, true, null, null, null, null));
                db.SaveChanges();
            }

            var validade = VisitanteHelper.DefinirValidade(new VisitanteTipo { visitante_tipo = 41, grupo = 40 }, inicio);

            Assert.Equal(inicio.Date.AddHours(18), validade.ValidadeFim);
        }

        // Visitor-type validity without time zones: an F rule ends within the access day without opening the calendar,
        // and a plain zero ends at the close of the start day.
        [Fact]
        public void ValidadeFFechaODiaEZeroTerminaNoFimDoDia()
        {
            var inicio = DateTime.Today.AddHours(9);

            var validadeF = VisitanteHelper.DefinirValidade(new VisitanteTipo { visitante_tipo = 42, validade = "1+18:00F" }, inicio);
            var validadeZero = VisitanteHelper.DefinirValidade(new VisitanteTipo { visitante_tipo = 43, validade = "0" }, inicio);

            Assert.Equal((false, true), (validadeF.liberarCalendario, validadeF.ApenasDT));
            Assert.Equal(inicio.Date.AddDays(1).AddSeconds(-1), validadeZero.ValidadeFim);
        }
    }
}
