/*
 * Provides the SignalR hub through which connected clients drive access devices and receive their
 * events. Clients call the instance methods to fire a relay output, start fingerprint or face
 * captures, extract and match fingerprint templates, save images and write device registrations.
 * Each device's controller is found in the GlobalVariables lists, either by IP and port or by
 * module id. Server-side code calls the static methods, which broadcast an event to every
 * connected client through the hub context and then repeat it on the home form. Failures are
 * logged rather than thrown, and the capture methods then return null.
 */
using MiveMex.Controller;
using MiveMex.Controller.ControlId;
using MiveMex.Controller.Hikvision;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model;
using MiveMex.Support;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using CatracaController = Integrador.Controller.CatracaController;
using GuaritaController = Integrador.Controller.Nice.GuaritaController;
using HikvisionFacialController = Integrador.Controller.Hikvision.HikvisionFacialController;

namespace MiveMex.SignalRCommunication.Hub
{
    /// <summary>
    /// Clients address the hub by this name when they connect, so the name must match theirs.
    /// </summary>
    [HubName("IntegradorHub")]
    public class IntegradorHub : Microsoft.AspNet.SignalR.Hub
    {
        /// <summary>
        /// Fires the relay of a configured output from a client's virtual button. The output row
        /// gives its receptor and module, and the module type decides which controller gets the
        /// command. The call ends silently on an unknown output, an inactive controller family, a
        /// module with no running controller or any other module type.
        /// </summary>
        public void AcionarBotaoVirtual(BotaoVirtual botaoVirtual)
        {
            using (var context = new IntegradorDbContext())
            {
                ReceptorSaida receptorSaida = context.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == botaoVirtual.receptor_saida_id);
                if (receptorSaida == null)
                    return;
                Modulo modulo = receptorSaida.receptor.modulo;

                if (modulo.modulo_tipo_id == 20) // Acionar saída da catraca
                {
                    if (!GlobalVariables.ControladoraCatracaAtiva())
                        return;

                    // Controllers are matched on the module's IP and on its port turned into text,
                    // because the controller keeps its port as a string.
                    CatracaController catracaController = GlobalVariables.listCatracaController.FirstOrDefault(x => x.GetCatraca().Ip == modulo.ip && x.GetCatraca().Porta == modulo.porta.ToString());
                    if (catracaController == null)
                        return;

                    catracaController.AcionarSaida((byte)modulo.indice.Value, (byte)receptorSaida.rele, 0);
                }
                else if (modulo.modulo_tipo_id == 10) // Acionar abertura terminal Control iD
                {
                    if (!GlobalVariables.BiometriaIpAtiva())
                        return;

                    BiometriaIpController biometriaIpController = GlobalVariables.listBiometriaIpController.FirstOrDefault(x => x.GetBiometriaIp().Ip == modulo.ip && x.GetBiometriaIp().Porta == modulo.porta.ToString());
                    if (biometriaIpController == null)
                        return;

                    biometriaIpController.OpenDoor();
                }
                else if (modulo.modulo_tipo_id == 1) // Acionar saída guarita
                {
                    if (!GlobalVariables.ModuloGuaritaAtivo())
                        return;

                    GuaritaController guaritaController = GlobalVariables.listGuaritaController.FirstOrDefault(x => x.GetGuarita().Ip == modulo.ip && x.GetGuarita().Porta == modulo.porta.ToString());
                    if (guaritaController == null)
                        return;

                    // The receptor's code picks the device type: TP is a passive tag, TX is a TX
                    // remote, and CTW or any other code is treated as a card.
                    Enumeration.TipoDispositivo receptor_tipo = Enumeration.TipoDispositivo.CARTAO;
                    if (receptorSaida.receptor.receptor_tipo == "TP")
                        receptor_tipo = Enumeration.TipoDispositivo.TAG_PASSIVO;
                    else if (receptorSaida.receptor.receptor_tipo == "CTW")
                        receptor_tipo = Enumeration.TipoDispositivo.CARTAO;
                    else if (receptorSaida.receptor.receptor_tipo == "TX")
                        receptor_tipo = Enumeration.TipoDispositivo.CONTROLE_TX;

                    // Receptors are numbered from 1 here but passed from 0, so receptor 1 reaches
                    // the controller as 0.
                    guaritaController.AcionarSaida(receptor_tipo, receptorSaida.receptor.receptor_numero - 1, receptorSaida.rele, true);
                }
            }
        }

        /// <summary>
        /// Hands the name and the base-64 image text to Util.SalvarImagemString64 unchanged.
        /// </summary>
        public void SalvarImagemString64(string nome, string imagemString64)
        {
            Util.SalvarImagemString64(nome, imagemString64);
        }

        /// <summary>
        /// Only id_local is passed on to DispositivoController.EscreverDispositivos; the other
        /// fields the client sent play no part.
        /// </summary>
        public void CadastrarDispositivo(Dispositivo dispositivo)
        {
            Integrador.Controller.DispositivoController.EscreverDispositivos(dispositivo.id_local);
        }

        /// <summary>
        /// Builds a fingerprint sample from a raw image. The template is extracted from the buffer
        /// using the given width and height, and its quality is scored from that template. The
        /// image, template and quality are returned together, with the second field left null.
        /// </summary>
        public BiometriaControlId GetTemplateControlId(byte[] imageBuf, uint width, uint height)
        {
            byte[] template = FenlazaIDKitController.GetTemplate(imageBuf, (int)width, (int)height);
            int quality = FenlazaIDKitController.GetTemplateQuality(template);
            Util.ImageBufferToBitmap(imageBuf, width, height);
            BiometriaControlId bio = new BiometriaControlId(imageBuf, null, template, quality);

            return bio;
        }

        /// <summary>
        /// Returns the library's match score for the two templates as is; deciding which score
        /// counts as a match is left to the caller.
        /// </summary>
        public int MatchTemplates(byte[] template1, byte[] template2)
        {
            return FenlazaIDKitController.MatchTemplates(template1, template2);
        }

        /// <summary>
        /// Announces an authorization opening, and does nothing unless the equipment connection is
        /// on. The broadcast runs in its own try, so a failure to reach clients is logged and the
        /// home form still opens the authorization when automatic opening is set.
        /// </summary>
        public static void AcessoAutorizacao(int? autorizacao_id_local, int? dispositivo_id_local, int? visitante_id_local = null)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Abrindo autorização");

                    try
                    {
                        // A static method has no hub instance, so clients are reached through the
                        // hub context kept by GlobalHost. The name of the dynamic call is the
                        // handler that clients must register.
                        Microsoft.AspNet.SignalR.IHubContext context = Microsoft.AspNet.SignalR.GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.AcessoAutorizacao(autorizacao_id_local, dispositivo_id_local, visitante_id_local);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                    }

                    if (GlobalVariables.Abertura_Automatica_Cadastro)
                        Util.AcessoAutorizacao(GlobalVariables.formHome, autorizacao_id_local, dispositivo_id_local, visitante_id_local);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Plays the alert sound from the Resources folder next to the running executable.
        /// SoundPlayer.Play returns without waiting for the sound to end, and any exception is
        /// logged.
        /// </summary>
        public static void TocarSomEvento()
        {
            try
            {
                try
                {
                    SoundPlayer sound = new SoundPlayer(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Resources\\alerta_evento.wav");
                    sound.Play();
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Relays a captured fingerprint image first to every client and then to the home form,
        /// only while the equipment connection is on. A failed broadcast is logged and does not
        /// stop the form update.
        /// </summary>
        public static void BiometriaCapturada(long user_id, string image64)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Biometria capturada");

                    try
                    {
                        Microsoft.AspNet.SignalR.IHubContext context = Microsoft.AspNet.SignalR.GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.BiometriaCapturada(user_id, image64);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                    }

                    // This may run off the UI thread, so InvokeIfRequired marshals the form update
                    // onto the form's own thread when needed.
                    Util.InvokeIfRequired(GlobalVariables.formHome, (MethodInvoker)delegate
                    {
                        GlobalVariables.formHome.BiometriaCapturada(user_id, image64);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reports an unidentified card in the same order as BiometriaCapturada: log it, broadcast
        /// it, then update the home form.
        /// </summary>
        public static void CartaoNaoIdentificado(int tipo, string serial)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Cartão não identificado: " + serial);

                    try
                    {
                        Microsoft.AspNet.SignalR.IHubContext context = Microsoft.AspNet.SignalR.GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.CartaoNaoIdentificado(tipo, serial);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                    }

                    Util.InvokeIfRequired(GlobalVariables.formHome, (MethodInvoker)delegate
                    {
                        // The form gets the type cast to TipoDispositivo, while the broadcast
                        // above sends the raw integer.
                        GlobalVariables.formHome.CartaoNaoIdentificado((Enumeration.TipoDispositivo)tipo, serial);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a fingerprint capture on the chosen terminal. Type 40 (Control iD) starts a
        /// remote capture tagged with idCapturaBiometria and then returns null, because the
        /// capture's outcome is not returned here. Type 110 (Hikvision) returns the controller's
        /// string for fingerprintId. Null is also returned for any other type, the connection being
        /// off, no active terminal, no running controller for moduloId or an exception.
        /// </summary>
        public string CapturarBiometria(int moduloTipo, int moduloId, int fingerprintId, int idCapturaBiometria)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Capturando biometria");

                    try
                    {
                        if (moduloTipo == 40)
                        {
                            if (!GlobalVariables.ControlIdAtiva())
                            {
                                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há terminais Control Id ativos no sistema");
                                return null;
                            }

                            // Terminals are found here by module id, not by IP and port as in
                            // AcionarBotaoVirtual.
                            ControlIdController controlIdController = GlobalVariables.listControlIdController.FirstOrDefault(x => x.GetControladoraControlId().ModuloId == moduloId);
                            if (controlIdController == null)
                            {
                                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Terminal Control Id selecionado não está ativo no sistema");
                                return null;
                            }

                            controlIdController.RemoteCaptureFingerprint(idCapturaBiometria);
                        }
                        else if (moduloTipo == 110)
                        {
                            if (!GlobalVariables.HikvisionFacialAtivo())
                            {
                                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há terminais Hikvision ativos no sistema");
                                return null;
                            }

                            HikvisionFacialController hikvisionFacialController = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == moduloId);
                            if (hikvisionFacialController == null)
                            {
                                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Terminal Hikvision selecionado não está ativo no sistema");
                                return null;
                            }

                            return hikvisionFacialController.CapturarDigital(fingerprintId);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Reads a face from a Hikvision terminal (type 110) and returns the controller's image.
        /// Any other type, the connection being off, no running controller for moduloId or an
        /// exception gives null.
        /// </summary>
        public Image CapturarFacial(int moduloTipo, int moduloId)
        {
            try
            {
                if (!GlobalVariables.Conectar_equipamentos)
                    return null;

                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Capturando biometria");

                try
                {
                    if (moduloTipo == 110)
                    {
                        if (!GlobalVariables.HikvisionFacialAtivo())
                        {
                            LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há terminais Hikvision ativos no sistema");
                            return null;
                        }

                        HikvisionFacialController hikvisionFacialController = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == moduloId);
                        if (hikvisionFacialController == null)
                        {
                            LogManager.Add(null, Enumeration.LogTipo.ERRO, "Terminal Hikvision selecionado não está ativo no sistema");
                            return null;
                        }

                        return hikvisionFacialController.CadatrarRostoEquipamento();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }
    }
}
