/*
 * Opens a configured output relay for a stored device and records the result. The method loads the
 * output and the device from the database, then checks that a device holding only an access
 * authorization may use that output. It then branches on the module type that owns the output.
 * Guard-house modules and turnstile modules are each matched to a running controller in a global
 * list by IP and port. Any other module type is only logged. A lookup miss is written through
 * LogManager and ends the call early instead of raising an error.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace MiveMex.Controller
{
    /// <summary>
    /// The class holds only a static method, so callers never create an instance.
    /// </summary>
    public class AcionamentoController
    {
        /// <summary>
        /// saida is the ReceptorSaida key and dispositivoIdLocal matches Dispositivo.id_local.
        /// modulo is the log target until the acting controller is found. marcarSaida is read only
        /// on the guard-house path.
        /// </summary>
        public static void AcionarSaida(int? saida, IModulo modulo, int dispositivoIdLocal, bool marcarSaida = false)
        {
            // A null output key returns without any log entry. Missing database records below are
            // logged instead.
            if (saida == null)
                return;

            // Every entity change below is saved through this one context, which is disposed when
            // the call ends.
            using (var context = new IntegradorDbContext())
            {
                // Both lookups take the first match, so duplicate keys are not reported.
                var saidaObj = context.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == saida);
                var dispositivoObj = context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                if(saidaObj == null)
                {
                    LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Não há saída configurada para o acionamento");
                    return;
                }

                if (dispositivoObj == null)
                {
                    LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Dispositivo não encontrado para o acionamento");
                    return;
                }

                // A device with no resident and no visitor, but with an access authorization,
                // needs the output's acionamento_autorizacao_acesso flag. For example, with
                // morador null, visitante null, autorizacao 5 and the flag false, the call logs
                // and stops before any relay is touched.
                if (dispositivoObj.morador_id_local == null && dispositivoObj.visitante_id_local == null && dispositivoObj.autorizacao_acesso_id_local != null)
                {
                    if(!saidaObj.acionamento_autorizacao_acesso)
                    {
                        LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Saída configurada não permite acionamentos apenas com autorização de acesso, é necessário registrar o visitante");

                        return;
                    }
                }

                // The branch is chosen by the type of the module that owns the output's receptor,
                // not by the modulo argument.
                if (saidaObj.receptor.modulo.modulo_tipo_id == (int)Enumeration.ModuloTipo.GUARITA)
                {
                    var moduloAcionamento = saidaObj.receptor.modulo;

                    // An absent or empty controller list writes the same message as a failed match
                    // below.
                    if (GlobalVariables.listGuaritaController == null || !GlobalVariables.listGuaritaController.Any())
                    {
                        LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Não foi possível acionar a saída configurada - Guarita não está ativo no sistema");
                        return;
                    }

                    // The module's numeric port is turned into a string because the controller
                    // exposes its port as a string.
                    var controller = GlobalVariables.listGuaritaController.FirstOrDefault(x => x.GetGuarita().Ip == moduloAcionamento.ip && x.GetGuarita().Porta == moduloAcionamento.porta.ToString());
                    if (controller == null)
                    {
                        LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Não foi possível acionar a saída configurada - Guarita não está ativo no sistema");
                        return;
                    }

                    LogManager.Add(controller.GetGuarita(), Enumeration.LogTipo.INFORMACAO, "Liberada passagem no guarita com código de barras " + dispositivoObj.serial);

                    // CARTAO is the fallback for any receptor type not listed. The "CTW" branch
                    // gives the same value explicitly.
                    Enumeration.TipoDispositivo tipoDisp = Enumeration.TipoDispositivo.CARTAO;
                    if (saidaObj.receptor.receptor_tipo == "TP")
                        tipoDisp = Enumeration.TipoDispositivo.TAG_PASSIVO;
                    else if (saidaObj.receptor.receptor_tipo == "CTW")
                        tipoDisp = Enumeration.TipoDispositivo.CARTAO;
                    else if (saidaObj.receptor.receptor_tipo == "TX")
                        tipoDisp = Enumeration.TipoDispositivo.CONTROLE_TX;

                    // The controller is given one less than the stored receptor number, so
                    // receptor 3 is passed as 2.
                    controller.AcionarSaida(tipoDisp, saidaObj.receptor.receptor_numero - 1, saidaObj.rele, true);
                    // The time is captured once, so the event and any closed visitor occurrence
                    // share the same exit timestamp.
                    var agora = DateTime.Now;
                    EventoController.Add(null, 1, dispositivoObj.tipo_id, dispositivoObj.serial, saidaObj.receptor.modulo_id, saidaObj.receptor.receptor_numero, saidaObj.receptor.receptor_tipo, saidaObj.numero, agora, true, controller.GetGuarita(), false, null, null, null, null, null, null);

                    // The home form's event list is refreshed only when that form exists.
                    if (GlobalVariables.formHome != null)
                        Util.AtualizarEventos(GlobalVariables.formHome);

                    // A device whose flag is false or null is marked as inside, and its entry time
                    // is saved right away.
                    if (dispositivoObj.dentro_condominio == null || dispositivoObj.dentro_condominio == false)
                    {
                        dispositivoObj.dentro_condominio = true;
                        dispositivoObj.dt_ultima_entrada = DateTime.Now;
                        context.SaveChanges();
                    }

                    // With marcarSaida set, the device is switched back to outside in a second
                    // save. A device that started outside therefore ends outside, with both its
                    // entry and exit times updated.
                    if (marcarSaida)
                    {
                        dispositivoObj.dentro_condominio = false;
                        dispositivoObj.dt_ultima_saida = DateTime.Now;
                        context.SaveChanges();

                        if (dispositivoObj.visitante_id_local != null)
                        {
                            // Only the first open occurrence for the visitor is closed, meaning
                            // one with no exit time and not yet finalized. Any others stay open.
                            var ocorrenciaVisitante = context.Ocorrencia.Where(x => x.visitante_id_local == dispositivoObj.visitante_id_local && x.dt_saida == null && x.finalizada == false).FirstOrDefault();
                            if (ocorrenciaVisitante != null)
                            {
                                ocorrenciaVisitante.finalizada = true;
                                // The occurrence is credited to the automatic-registration person
                                // and reset to unsynchronized. Its dt_update gets a fresh clock
                                // reading rather than agora.
                                ocorrenciaVisitante.pessoa_finalizacao = GlobalVariables.PESSOA_REGISTRO_AUTOMATICO;
                                ocorrenciaVisitante.dt_saida = agora;
                                ocorrenciaVisitante.sincronizado = false;
                                ocorrenciaVisitante.dt_update = DateTime.Now;
                                context.SaveChanges();

                                LogManager.Add(controller.GetGuarita(), Enumeration.LogTipo.INFORMACAO, "Finalizado acesso do dispositivo do tipo " + dispositivoObj.tipo_id.ToString() + " e serial " + dispositivoObj.serial);
                            }
                        }
                    }

                    return;
                }
                else if(saidaObj.receptor.modulo.modulo_tipo_id == (int)Enumeration.ModuloTipo.CATRACA)
                {
                    var moduloAcionamento = saidaObj.receptor.modulo;
                    // The turnstile controller is matched by IP and port, in the same way as the
                    // guard-house lookup.
                    var controller = GlobalVariables.listCatracaController.FirstOrDefault(x => x.GetCatraca().Ip == moduloAcionamento.ip && x.GetCatraca().Porta == moduloAcionamento.porta.ToString());
                    if (controller == null)
                    {
                        LogManager.Add(modulo, Enumeration.LogTipo.ERRO, "Não foi possível acionar a saída configurada - Controladora não está ativa no sistema");
                        return;
                    }
                    var catraca = controller.GetCatraca();

                    // The mode letter is compared in lower case, so "C" and "c" both select
                    // turnstile mode.
                    if (catraca.ModoCatraca.ToLower() == "c")
                    {

                        // When both directional outputs exist, the device's presence flag picks
                        // the direction. A device inside uses the exit output; false or null uses
                        // the entry output.
                        if (catraca.ReceptorSaidaSaida != null && catraca.ReceptorSaidaEntrada != null)
                        {
                            if(dispositivoObj.dentro_condominio == true)
                            {
                                if(catraca.ReceptorSaidaSaida != null)
                                {
                                    // The device's group must be linked to the chosen output in
                                    // ReceptorSaidaGrupo. For example, a device in group 4 inside,
                                    // with exit output 10, passes only if the row (grupo 4, saída
                                    // 10) exists.
                                    var gruposValido = context.ReceptorSaidaGrupo.Any(x => x.grupo_id == dispositivoObj.grupo_id && x.receptor_saida_id == catraca.ReceptorSaidaSaida.receptor_saida);
                                    if (gruposValido)
                                    {
                                        // The module index and relay number are passed as bytes,
                                        // together with the device itself for identification.
                                        controller.AcionarSaidaComIdentificacao(dispositivoObj, (byte)moduloAcionamento.indice, (byte)catraca.ReceptorSaidaSaida.rele);
                                        LogManager.Add(catraca, Enumeration.LogTipo.INFORMACAO, "Liberada passagem no modo catraca com serial " + dispositivoObj.serial);

                                        return;
                                    }
                                }

                                // This is reached when no group link matches. AddErroPassagem is
                                // used for denied passages, in place of Add.
                                LogManager.AddErroPassagem(catraca, Enumeration.LogTipo.ERRO, "Negada passagem para dispositivo com serial " + dispositivoObj.serial + ": saída ou grupo não configurados");

                            }
                            else
                            {
                                // This branch covers devices outside and devices whose presence
                                // flag is null.
                                if (catraca.ReceptorSaidaEntrada != null)
                                {
                                    var gruposValido = context.ReceptorSaidaGrupo.Any(x => x.grupo_id == dispositivoObj.grupo_id && x.receptor_saida_id == catraca.ReceptorSaidaEntrada.receptor_saida);
                                    if (gruposValido)
                                    {
                                        controller.AcionarSaidaComIdentificacao(dispositivoObj, (byte)moduloAcionamento.indice, (byte)catraca.ReceptorSaidaEntrada.rele);
                                        LogManager.Add(catraca, Enumeration.LogTipo.INFORMACAO, "Liberada passagem no modo catraca com serial " + dispositivoObj.serial);

                                        return;
                                    }
                                }
                                // This is the same denial as the exit branch, for an entry with no
                                // matching group link.
                                LogManager.AddErroPassagem(catraca, Enumeration.LogTipo.ERRO, "Negada passagem para dispositivo com serial " + dispositivoObj.serial + ": saída ou grupo não configurados");

                            }
                        }
                        else if(catraca.ReceptorSaidaAmbos != null)
                        {
                            // A single shared output serves both directions, so no group or
                            // presence check is made.
                            LogManager.Add(catraca, Enumeration.LogTipo.INFORMACAO, "Liberando passagem para saída " + catraca.ReceptorSaidaAmbos.rele.ToString() + " índice " + moduloAcionamento.indice + " dispositivo " + dispositivoObj.dispositivo.GetValueOrDefault());

                            controller.AcionarSaidaComIdentificacao(dispositivoObj, (byte)moduloAcionamento.indice, (byte)catraca.ReceptorSaidaAmbos.rele);
                            LogManager.Add(catraca, Enumeration.LogTipo.INFORMACAO, "Liberada passagem no modo catraca com serial " + dispositivoObj.serial);
                        }
                        else
                        {
                            // This applies when neither the directional pair nor a shared output
                            // is configured.
                            LogManager.AddErroPassagem(catraca, Enumeration.LogTipo.ERRO, "Negada passagem para dispositivo com serial " + dispositivoObj.serial + ": não há saídas configuradas");
                        }
                    }
                    else if(moduloAcionamento.modo_catraca.ToLower() == "p")
                    {
                        // Door mode works only with the shared output and never checks groups.
                        if (catraca.ReceptorSaidaAmbos == null)
                        {
                            LogManager.AddErroPassagem(catraca, Enumeration.LogTipo.ERRO, "Negada passagem para dispositivo com serial " + dispositivoObj.serial + ": não há saídas configuradas");
                            return;
                        }

                        LogManager.Add(controller.GetCatraca(), Enumeration.LogTipo.INFORMACAO, "Liberada passagem no modo porta com serial " + dispositivoObj.serial);

                        controller.AcionarSaidaComIdentificacao(dispositivoObj, (byte)moduloAcionamento.indice, (byte)catraca.ReceptorSaidaAmbos.rele);
                        // The event is recorded with fixed receptor values instead of values taken
                        // from saidaObj.
                        EventoController.Add(null, 1, 8, dispositivoObj.serial, moduloAcionamento.modulo, 1, "STR", 1, DateTime.Now, true, controller.GetCatraca(), false, null, null, null, null, null, null);

                        if (GlobalVariables.formHome != null)
                            Util.AtualizarEventos(GlobalVariables.formHome);

                    }
                    else
                    {
                        // Any mode letter other than "c" or "p" denies the passage.
                        LogManager.AddErroPassagem(controller.GetCatraca(), Enumeration.LogTipo.ERRO, "Negada passagem para dispositivo com serial " + dispositivoObj.serial + ": Modo controladora inválido");

                    }

                    // The turnstile path leaves the presence flags unchanged and never calls
                    // SaveChanges.
                    return;
                }
                else
                {
                    // Other module types only write a denial entry that names the module id. No
                    // relay is triggered.
                    LogManager.AddErroPassagem(modulo, Enumeration.LogTipo.ERRO, "Tipo de módulo atualmente não suportado: Módulo - " + saidaObj.receptor.modulo_id.ToString());
                }
            }
        }
    }
}
