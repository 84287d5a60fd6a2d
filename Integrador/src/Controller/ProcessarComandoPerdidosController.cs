/*
 * Retries two kinds of work that were left undone: camera recordings not yet uploaded for
 * completed public deliveries, and delivery labels from the last ten minutes that were never
 * printed. Each retry runs on a background task behind its own static flag, and a call made while
 * that flag is set returns at once. The flag is cleared in finally. Each item that succeeds is
 * saved on its own, with its update time and sincronizado = false. ImprimirEtiqueta looks up the
 * printer module in the database and picks the print path by model: Elgin L42 Pro through a local
 * controller, DYMO through a local controller or through the SignalR hub. Every failure is
 * returned as false with a user-facing message.
 */
using Integrador.Controller.CameraIPC;
using Integrador.Controller.Impressora;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class ProcessarComandoPerdidosController
    {
        /// <summary>
        /// Set while a recording retry is running, so overlapping calls do nothing until the
        /// running one clears it.
        /// </summary>
        private static bool _isRunnerVideo = false;
        /// <summary>
        /// Plays the same role as _isRunnerVideo for the label retry.
        /// </summary>
        private static bool _isRunnerImpressao = false;

        /// <summary>
        /// Both methods return right after starting their tasks, so the two retries run at the same
        /// time.
        /// </summary>
        public static void ProcessarComandosPerdidos()
        {
            BuscarVideoPerdido();
            BuscarImpressaoPerdida();
        }

        public static void BuscarVideoPerdido()
        {
            if (_isRunnerVideo)
            {
                return;
            }

            _isRunnerVideo = true;

            // The lambda is async, so StartNew's outer task ends at the first await. The finally
            // block still runs only after the whole lambda finishes, which keeps _isRunnerVideo
            // set until the work is really done.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    using (IntegradorDbContext dbContext = new IntegradorDbContext())
                    {
                        // Selects deliveries that have an end time, a COMPLETO status and a null
                        // or blank recording path.
                        List<EncomendaPublica> listEncomendaPublicaGravarVideoPerdido = dbContext.EncomendaPublica
                                                                                    .Where(enc => enc.dt_fim != null && enc.status == (int)postEncomendaPublicaStatus.COMPLETO
                                                                                           && (enc.path_gravacao == null || enc.path_gravacao.Trim() == ""))
                                                                                    .ToList();

                        //Precisa haver gravação
                        if (listEncomendaPublicaGravarVideoPerdido.Any() && GlobalVariables.CameraIPAtiva())
                        {
                            //Buscar camera por id do botão virtual
                            var camId = dbContext.BotaoVirtual
                                .Where(x => x.ativo
                                    && x.encomenda_publica
                                    && x.modulo_camera_id != null)
                                .Select(x => x.modulo_camera_id)
                                .FirstOrDefault();

                            //Precisa estar online
                            CameraIPController cameraIPController = GlobalVariables.listCameraIpControler.FirstOrDefault(x => x.getCameraIP().ModuloId == camId);
                            // Without a matching controller whose camera is CONECTADO, nothing is
                            // changed, and the deliveries stay selectable on the next run.
                            if (cameraIPController != null && cameraIPController.getCameraIP().Status == ModuloStatus.CONECTADO)
                            {
                                // Recordings are made and uploaded one at a time, because each
                                // await finishes before the next delivery starts.
                                foreach (var enc in listEncomendaPublicaGravarVideoPerdido)
                                {
                                    DateTime dthoraEntrega = enc.dt_insert;
                                    // The recording covers dt_insert to dt_fim of the delivery and
                                    // is named after its encomenda_publica number.
                                    bool success = await cameraIPController.IniciarGravacao(GlobalVariables.PATH_RECORDS, enc.encomenda_publica.ToString(), dthoraEntrega, enc.dt_fim);

                                    if (success)
                                    {
                                        // After a successful IniciarGravacao, the file at the
                                        // camera's ProcessRerordPath is opened and streamed to the
                                        // upload.
                                        using (FileStream file = File.OpenRead(cameraIPController.getCameraIP().ProcessRerordPath))
                                        {
                                            string path = Path.GetExtension(cameraIPController.getCameraIP().ProcessRerordPath);

                                            // The literal id_condominio in the bucket path is
                                            // replaced by the condominium id, then the delivery
                                            // number and file extension are appended. For example,
                                            // "b/id_condominio/" with id 42, delivery 15 and
                                            // ".mp4" gives "b/42/15.mp4".
                                            string keyNameVideo = $"{GlobalVariables.PATH_CLOUDFLARE_BUCKET.Replace("id_condominio", GlobalVariables.ID_CONDOMINIO.ToString())}{enc.encomenda_publica}{path}";
                                            if (await SincronizacaoDados.SendRecordCloudAsync(keyNameVideo, file))
                                            {
                                                // Saving after each upload keeps earlier uploads
                                                // recorded even if a later delivery throws and ends
                                                // the loop.
                                                enc.path_gravacao = keyNameVideo;
                                                enc.dt_update = DateTime.Now;
                                                enc.sincronizado = false;
                                                dbContext.SaveChanges();
                                            }
                                        }
                                    }
                                }                            
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One exception stops the remaining deliveries; it is logged, and the next run
                    // picks them up again.
                    LogManager.Add(ModuloTipo.DESCONHECIDO, Util.GetIPMachine(), LogTipo.ERROR, "Erro ao obter gravacao da encomenda publica " + ex.Message + "---" + ex.StackTrace, DateTime.Now);
                }
                finally
                {
                    _isRunnerVideo = false;
                }
            });           
        }

        public static void BuscarImpressaoPerdida()
        {
            // The label retry uses the same guard pattern as BuscarVideoPerdido, with its own
            // flag.
            if (_isRunnerImpressao)
            {
                return;
            }

            _isRunnerImpressao = true;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (IntegradorDbContext entities = new IntegradorDbContext())
                    {
                        //reimprime as etiquetas... nos ultimos 10 minutos
                        DateTime dtLimite = DateTime.Now.AddMinutes(-10);
                        // Only unprinted labels created in the last ten minutes are retried,
                        // oldest first. At 14:30 a label from 14:25 is retried, while one from
                        // 14:19 is never picked up here again.
                        var listMovs = entities.EntregaEtiqueta
                                    .Where(etq => etq.dthora_impressao == null
                                            && etq.dthora >= dtLimite)
                                    .OrderBy(etq => etq.dthora)
                                    .ToList();

                        foreach (var mov in listMovs)
                        {
                            string erro;
                            // Only the success flag of the tuple is used; the message comes from
                            // the out parameter.
                            if (ImprimirEtiqueta(entities, mov.ica_modulo, mov.bloco_nome, mov.unidade_nome, mov.pessoa_nome, mov.dthora, out erro).Item1)
                            {
                                // Each printed label is saved at once with its print time, so it
                                // drops out of the next query.
                                mov.dthora_impressao = DateTime.Now;
                                mov.sincronizado = false;
                                entities.SaveChanges();
                            }
                            else
                            {
                                // A failed label is only logged, and it is tried again on later
                                // runs while it is still inside the ten-minute window.
                                LogManager.Add(ModuloTipo.DESCONHECIDO, Util.GetIPMachine(), LogTipo.ERROR, String.Format("Erro ao imprimir etiqueta perdida: {0}, módulo: {1} - {2}", mov.entregas_etiqueta, mov.ica_modulo, erro), DateTime.Now);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(ModuloTipo.DESCONHECIDO, Util.GetIPMachine(), LogTipo.ERROR, "Erro ao imprimir etiquetas perdidas " + ex.Message + "---" + ex.StackTrace, DateTime.Now);
                }
                finally
                {
                    _isRunnerImpressao = false;
                }
            });
        }

        /// <summary>
        /// Returns the same message twice, in the tuple and in the out parameter, and erro is null
        /// on success.
        /// </summary>
        public static (bool success, string erro) ImprimirEtiqueta(IntegradorDbContext dbContext, int ica_modulo, string bloco_nome, string unidade_nome, string pessoa_nome, DateTime dthora, out string erro)
        {
            erro = null;
            // Takes the first active module whose modulo equals ica_modulo. When none exists, the
            // message reports the module as missing.
            Modulo imp = dbContext.Modulo.Where(x => x.ativo
                                                  && x.modulo == ica_modulo)
                                               .FirstOrDefault();

            if (imp == null)
            {
                erro = "Módulo não encontrado no sistema da portaria";
                return (false, erro);
            }

            // Elgin L42 Pro: the controller must be registered, its status must be PRONTA, and
            // then the label is printed. Each failure maps to its own message.
            if(imp.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA && imp.modelo == (int)ImpressoraModelo.ELGIN_L42_PRO)
            {
                var impressora = GlobalVariables.listImpressoraElginL42ProController.FirstOrDefault(x => x.GetImpressora.ModuloId == imp.modulo);
                if (impressora == null)
                {
                    erro = "Impressora não encontrada.";
                    return (false, erro);
                }

                StatusImpressora statusImpressora = impressora.GetPrinterStatus();
                if (statusImpressora != StatusImpressora.PRONTA)
                {
                    // A status other than PRONTA is turned into an instruction for the user by
                    // MensagemStatusImpressora.
                    erro = MensagemStatusImpressora(statusImpressora);
                    return (false, erro);
                }

                // The first label line joins block and unit with a hyphen, for example "A" and
                // "101" give "A-101".
                if (!impressora.ImprimirEtiqueta(bloco_nome + "-" + unidade_nome, pessoa_nome, dthora.ToString()))
                {
                    erro = "Falha na impressão, entre em contato com o suporte do sistema";
                    return (false, erro);
                }

                return (true, null);
            }

            // Outside a server, or when the module has a local DYMO controller, this falls through
            // to ImprimirEtiquetaDymo.
            if (imp.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA && imp.modelo == (int)ImpressoraModelo.IW_DYMO)
            {
		        // On a server with no local DYMO controller for this module, the label is sent
		        // through the SignalR hub instead, and the hub's second tuple item becomes the
		        // message.
		        if(GlobalVariables.listImpressoraDymoController == null || !GlobalVariables.listImpressoraDymoController.Any(x => x.GetImpressora.ModuloId == imp.modulo))
                {
                    if(GlobalVariables.SERVIDOR)
                    {
                        var response = Integrador.Connectivity.SignalR.Hub.IntegradorHub.ImprimirEtiquetaNoClient(imp.modulo, bloco_nome + "-" + unidade_nome, pessoa_nome, dthora.ToString());
                        erro = response.Item2;

                        return response;
                    }
                }

                // When no local controller exists and this is not a server, ImprimirEtiquetaDymo
                // reports that the printer is not on this computer.
                return ImprimirEtiquetaDymo(imp.modulo, bloco_nome + "-" + unidade_nome, pessoa_nome, dthora.ToString(), out erro);
            }

            // Any module that is not an Elgin L42 Pro or DYMO printer ends here.
            erro = "Modelo de impressora não suportado.";
            return (false, erro);
        }

        /// <summary>
        /// Utilizado exclusivamente para impresso de Etiqueta DYMO
        /// </summary>
        public static (bool, string) ImprimirEtiquetaDymo(int moduloId, string unidade, string pessoa_nome, string data, out string erro)
        {
            erro = null;

            // The null-conditional makes a null controller list count as "printer not found".
            ImpressoraDymoController impressoraDymoController = GlobalVariables.listImpressoraDymoController?.FirstOrDefault(x => x.GetImpressora.ModuloId == moduloId);
            if (impressoraDymoController == null)
            {
                erro = "Impressora não encontrada neste computador.";
                return (false, erro);
            }

            StatusImpressora statusImpressora = impressoraDymoController.GetPrinterStatus();
            if (statusImpressora != StatusImpressora.PRONTA)
            {
                // Unlike the Elgin path, every status other than PRONTA gets this one USB message.
                erro = "A impressora de etiquetas não respondeu. Verifique se ela está ligada e com o cabo USB conectado e tente novamente.";
                return (false, erro);
            }

            if (!impressoraDymoController.ImprimirEtiqueta(unidade, pessoa_nome, data))
            {
                erro = "Falha na impressão, entre em contato com o suporte do sistema";
                return (false, erro);
            }

            return (true, null);
        }

        /// <summary>
        /// Maps printer statuses to instructions for the user. PRONTA and any status not listed
        /// fall to the generic message.
        /// </summary>
        private static string MensagemStatusImpressora(StatusImpressora status)
        {
            switch (status)
            {
                case StatusImpressora.TAMPA_ABERTA:
                    return "A tampa da impressora de etiquetas está aberta. Feche a tampa até travar e tente novamente.";
                case StatusImpressora.SEM_ETIQUETA:
                    return "A impressora de etiquetas está sem etiqueta. Coloque um novo rolo, feche a tampa e tente novamente.";
                case StatusImpressora.MAL_ENCAIXADA:
                    return "A etiqueta está mal encaixada na impressora. Abra a tampa, passe a etiqueta pelas guias até a saída, feche a tampa e tente novamente.";
                case StatusImpressora.PAUSADA:
                    return "A impressora de etiquetas está pausada. Aperte o botão FEED da impressora para retomar e tente novamente.";
                case StatusImpressora.SEM_CONEXÃO:
                    return "A impressora de etiquetas não respondeu. Verifique se ela está ligada e com o cabo de rede conectado e tente novamente.";
                default:
                    return "A impressora de etiquetas não está pronta para imprimir. Verifique a impressora e tente novamente.";
            }
        }
    }
}
