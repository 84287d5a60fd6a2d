using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Integrador.Controller;
using Integrador.Controller.Intelbras;
using IntegradorVDSControlIdService;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo.Intelbras;
using Newtonsoft.Json.Linq;
using Security.Tests.Devices;
using Xunit;
using IntegradorGlobal = Integrador.GlobalVariables;

namespace Security.Tests.Service
{
    /// <summary>
    /// Um terminal facial Intelbras em validação online posta cada leitura em IntelbrasService/IntelbrasBioTEvent;
    /// o serviço acha a credencial (DispositivoController.GetDispositivoDB), decide (AcessoController.AutorizarAcesso)
    /// e responde ao terminal.
    /// </summary>
    [Collection("Banco de dados")]
    public class IntelbrasValidacaoOnlineTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        /// <summary>
        /// USERID is the user the terminal knows the resident by; CARTAO and QRCODE are the serials
        /// written under that user and read back later.
        /// </summary>
        private const string USERID = "5000001", CARTAO = "3735928559", QRCODE = "70001";

        // O cartão e o QR code que o programa gravou no terminal para um morador (EscreverDispositivos) voltam
        // como o terminal os lê, o cartão pelo seu número e o QR code cifrado como impresso, e são liberados,
        // cada passagem ficando como evento do módulo; um cartão que o programa não conhece é recusado sem erro.
        [Fact]
        public void CartaoEQrCodeGravadosPeloProgramaSaoLiberados()
        {
            using (var terminal = new StandInIntelbrasFacial())
            {
                // id_local of the card and the QR code, in insertion order. They drive the write
                // to the terminal and must match the recorded events' dispositivo_id_local.
                var ids = new List<int>();
                // Seeds the test condominium with the card and QR code credential types and the
                // Intelbras facial module type.
                Security.Tests.DB.CondominioDeTeste.Semear(new[] { (int)MiveMex.Enumeration.TipoDispositivo.CARTAO, (int)MiveMex.Enumeration.TipoDispositivo.QR_CODE }, (int)MiveMex.Enumeration.ModuloTipo.INTELBRAS_FACIAL);
                using (var db = new IntegradorDbContext())
                {
                    // Sets the condominium's QR code cipher to AES. The QR event below carries the
                    // serial passed through Security.Encrypt, as it would be printed.
                    db.Condominio.Single().qr_code_cript = (int)MiveMex.Enumeration.CryptoTipo.AES;
                    db.Modulo.Add(new Modulo { modulo = 13, condominio_id = 1, nome = "Facial", ip = "127.0.0.1", porta = terminal.Port, modulo_tipo_id = (int)MiveMex.Enumeration.ModuloTipo.INTELBRAS_FACIAL, validacao_online = true, ativo = true, dt_insert = DateTime.Now });
                    db.Receptor.Add(new Receptor { receptor = 1, modulo_id = 13, receptor_numero = 1, receptor_tipo = "FC", ativo = true });
                    db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 1, receptor_id = 1, numero = 1, direcao = "E", nome = "Portaria", ativo = true });
                    db.Grupo.Add(new Grupo { grupo = 1, condominio_id = 1, nome = "Moradores", ativo = true });
                    db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 1, receptor_saida_id = 1, grupo_id = 1 });
                    var morador = new Morador { morador = 1, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                    db.Morador.Add(morador);
                    // Saved first so morador.id_local is filled before MoradorModulo and the
                    // devices refer to it.
                    db.SaveChanges();
                    // Links the resident to module 13 under USERID, the user the terminal's card
                    // list is read by below.
                    db.MoradorModulo.Add(new MoradorModulo { condominio_id = 1, morador_id_local = morador.id_local, modulo_id = 13, userid = USERID, dt_insert = DateTime.Now });
                    foreach (var (tipo, serial) in new[] { (MiveMex.Enumeration.TipoDispositivo.CARTAO, CARTAO), (MiveMex.Enumeration.TipoDispositivo.QR_CODE, QRCODE) })
                    {
                        var dispositivo = new Dispositivo { condominio_id = 1, tipo_id = (int)tipo, serial = serial, grupo_id = 1, identificador = "MARIA SOUZA", morador_id_local = morador.id_local, unidade_id = 101, ativo = true, dt_insert = DateTime.Now };
                        db.Dispositivo.Add(dispositivo);
                        // Saving inside the loop gives each device its id_local before it is added
                        // to ids.
                        db.SaveChanges();
                        ids.Add(dispositivo.id_local);
                    }
                }
                MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };
                // The integrator's condominium id is set to match the seeded condominium 1.
                IntegradorGlobal.ID_CONDOMINIO = 1;
                var facial = new IntelbrasFacial("127.0.0.1", terminal.Port.ToString(), 13, "admin", "senha", true, "127.0.0.1", 2845, MiveMex.Enumeration.ModuloModeloIntelbras.FACIAL_INTELBRAS);
                var controller = new IntelbrasFacialController(facial);
                // The originals are restored in finally, so later tests don't find this controller
                // in the integrator's lists.
                var (facialOriginal, controllerOriginal) = (IntegradorGlobal.listIntelbrasFacial, IntegradorGlobal.listIntelbrasFacialController);
                IntegradorGlobal.listIntelbrasFacial = new List<IntelbrasFacial> { facial };
                IntegradorGlobal.listIntelbrasFacialController = new List<IntelbrasFacialController> { controller };
                try
                {
                    // Registers each device for the modules. EscreverDispositivos then writes the
                    // pending ones through the controllers in the swapped lists, so the swap must
                    // come first.
                    foreach (var id in ids)
                        DispositivoController.GerenciarDispositivoModulo(id, false);
                    // Runs on another thread and blocks until it finishes.
                    Task.Run(() => DispositivoController.EscreverDispositivos()).Wait();
                }
                finally
                {
                    (IntegradorGlobal.listIntelbrasFacial, IntegradorGlobal.listIntelbrasFacialController) = (facialOriginal, controllerOriginal);
                }
                var gravados = controller.BuscarCartaoFromUser(USERID).GetCardSerial().Select(x => x.CardNo).OrderBy(x => x).ToList();
                Assert.Equal(new[] { CARTAO, QRCODE }, gravados);

                // auth answers in posting order, compared below against true, true, false.
                var respostas = new List<string>();
                HostNoMono.Servico(typeof(IntelbrasService), typeof(IIntelbrasService), "IntelbrasService/", (cliente, endereco) =>
                {
                    // o cartão com o usuário que o terminal conhece; o QR code lido (cifrado, não gravado) e
                    // um cartão desconhecido, sem usuário
                    foreach (var (metodo, cardNo, userId) in new[] { (1, CARTAO, USERID), (14, MiveMex.Support.Security.Encrypt(QRCODE), ""), (1, "123456", "") })
                    {
                        // One AccessControl event in the Events array, with the read's card
                        // number, user and method under Data.
                        var evento = new JObject
                        {
                            ["Events"] = new JArray(new JObject { ["Code"] = "AccessControl", ["Action"] = "Pulse", ["Index"] = 0, ["Data"] = new JObject
                            {
                                ["CardNo"] = cardNo, ["UserID"] = userId, ["Method"] = metodo, ["ErrorCode"] = 96, ["Status"] = 0, ["Door"] = 0, ["Type"] = "Entry"
                            } }),
                            ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        }.ToString();
                        // o terminal posta o evento como uma parte de um corpo multipart
                        var corpo = new StringContent("--myboundary\r\nContent-Type: text/plain\r\n\r\n" + evento + "\r\n--myboundary--\r\n", Encoding.UTF8);
                        // The boundary parameter must match the --myboundary markers in the body,
                        // or the part holding the event can't be located.
                        corpo.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/x-mixed-replace; boundary=myboundary");
                        // Reads the service's JSON answer and takes auth as a string, so the
                        // comparison below uses "true" and "false".
                        respostas.Add((string)JObject.Parse(cliente.PostAsync(new Uri(endereco, "IntelbrasBioTEvent"), corpo).Result.Content.ReadAsStringAsync().Result)["auth"]);
                    }
                });

                // The stored card and the encrypted QR code are allowed; the unknown card is
                // refused.
                Assert.Equal(new[] { "true", "true", "false" }, respostas);
                using (var db = new IntegradorDbContext())
                {
                    var logs = db.Log.Select(x => x.descricao).ToList();
                    // The unknown card is reported as a credential not found rather than as an
                    // error.
                    Assert.Contains(logs, x => x.StartsWith("Não foi possível encontrar credencial"));
                    // No event raised a handling error, including the unknown card.
                    Assert.DoesNotContain(logs, x => x.StartsWith("Erro ao tratar evento"));
                }
                // os eventos são gravados fora do atendimento
                List<int?> eventos = null;
                // Events are recorded after the answer is sent, so the query is polled through
                // WaitFor with a 10000 ms limit until module 13 has at least two events.
                Assert.True(StandInTcpDevice.WaitFor(() =>
                {
                    using (var db = new IntegradorDbContext())
                        eventos = db.Evento.Where(x => x.modulo == 13).Select(x => x.dispositivo_id_local).OrderBy(x => x).ToList();
                    return eventos.Count >= 2;
                }, 10000));
                // The events must carry exactly the card's and the QR code's ids in id order, so a
                // recorded event for the unknown card would fail this.
                Assert.Equal(ids.Select(x => (int?)x), eventos);
            }
        }
    }
}
