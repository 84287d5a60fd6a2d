/*
 * Turns a credential read or an explicit request into a relay pulse on a running device
 * controller. The first AcionarSaida looks up the configured output and the read credential, and
 * checks whether a bare access authorization may open that output. For guarita or catraca modules
 * it then finds the live controller in the GlobalVariables lists by ip and port, drives its relay,
 * logs the passage and may update the credential's inside/outside state. The second AcionarSaida
 * resolves an output by id and hands it to AcionarRele, which dispatches on modulo_tipo_id to the
 * matching controller. It can also record a button event. Both report through LogManager and push
 * event refreshes through IntegradorHub.
 */
using Integrador;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Controller;
using Integrador.Controller.ControlId;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Nice;
using Integrador.Model;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    public class AcionamentoController
    {
        private static DateTime? ultimoAcionamentoUnidade;
        private static Dictionary<int, DateTime> listUltimosAcionamentoUnidade = new Dictionary<int, DateTime>();

        /// <summary>
        /// Checks a read credential against an output: saida is a receptor_saida key and
        /// dispositivoIdLocal is the credential's id_local. With marcarSaida, the guarita path also
        /// flags the credential as gone out after the pulse and closes its visitor's open
        /// occurrence.
        /// </summary>
        public static void AcionarSaida(int? saida, IModulo modulo, int dispositivoIdLocal, bool marcarSaida = false)
        {
            if (saida == null) return;
            using (var cdb = new IntegradorDbContext())
            {
                // Both lookups run before either null check, so a missing output is reported ahead
                // of a missing credential when both are absent.
                ReceptorSaida receptorSaida = cdb.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == saida);
                Dispositivo dispositivo = cdb.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                if (receptorSaida == null)
                {
                    LogManager.Add(modulo, LogTipo.NEGADO, "Não há saída configurada para o acionamento");
                    return;
                }

                if (dispositivo == null)
                {
                    LogManager.Add(modulo, LogTipo.ERRO, "Dispositivo não encontrado para o acionamento");
                    return;
                }
                // A credential linked only to an access authorization, with no resident or
                // visitor, may open this output unless acionamento_autorizacao_acesso is false.
                // Only an explicit false denies.
                if (dispositivo.morador_id_local == null && dispositivo.visitante_id_local == null && dispositivo.autorizacao_acesso_id_local != null)
                {
                    if (receptorSaida.acionamento_autorizacao_acesso == false)
                    {
                        LogManager.Add(modulo, LogTipo.NEGADO, "Saída configurada não permite acionamentos apenas com autorização de acesso, é necessário registrar o visitante");
                        if (dispositivo.visitante_id_local != null)
                        {
                            var visitante = cdb.Visitante.FirstOrDefault(x => x.id_local == dispositivo.visitante_id_local);
                            Task.Factory.StartNew(() => IntegradorHub.AbrirAcessoAutorizacao(dispositivo.autorizacao_acesso_id_local));
                            return;
                        }
                        return;
                    }
                }

                // Only guarita and catraca modules are handled on this path; any other module type
                // is logged as unsupported in the final else.
                if (receptorSaida.receptor.modulo.modulo_tipo_id == (int)ModuloTipo.GUARITA)
                {
                    Nice.GuaritaController guaritaController;
                    var moduloAcionamento = receptorSaida.receptor.modulo;
                    // An empty or null controller list is reported the same way as a list with no
                    // matching controller.
                    if (GlobalVariables.listGuaritaController == null || !GlobalVariables.listGuaritaController.Any())
                    {
                        LogManager.Add(modulo, LogTipo.NEGADO, "Não foi possível acionar a saída configurada - Guarita não está ativo no sistema");
                        return;
                    }
                    // The controller is matched on the module's ip and on its port compared as a
                    // string, so both must equal what the running controller holds.
                    guaritaController = GlobalVariables.listGuaritaController.FirstOrDefault(x => x.GetGuarita().Ip == moduloAcionamento.ip && x.GetGuarita().Porta == moduloAcionamento.porta.ToString());
                    if (guaritaController == null)
                    {
                        LogManager.Add(modulo, LogTipo.NEGADO, "Não foi possível acionar a saída configurada - Guarita não está ativo no sistema");
                        return;
                    }
                    // This is logged before the pulse is sent, so the entry exists even if the
                    // controller's AcionarSaida then throws.
                    LogManager.Add(guaritaController.GetGuarita(), LogTipo.AUTORIZADO, "Liberada passagem no guarita com código de barras " + dispositivo.serial);

                    // Maps receptor_tipo to the device type the guarita takes: TP to Telaprox, TX
                    // to CONTROLE, and CTW or any other value to Leitor.
                    TipoDispositivo tpDispositivo = TipoDispositivo.Leitor;
                    if (receptorSaida.receptor.receptor_tipo == "TP")
                        tpDispositivo = TipoDispositivo.Telaprox;
                    else if (receptorSaida.receptor.receptor_tipo == "CTW")
                        tpDispositivo = TipoDispositivo.Leitor;
                    else if (receptorSaida.receptor.receptor_tipo == "TX")
                        tpDispositivo = TipoDispositivo.CONTROLE;

                    // receptor_numero is sent minus one, e.g. receptor 3 goes out as index 2.
                    guaritaController.AcionarSaida(tpDispositivo, receptorSaida.receptor.receptor_numero - 1, receptorSaida.rele, true);
                    var dataPassagem = DateTime.Now;
                    // Records the passage as an event for this credential and module with the
                    // pulse time, then asks the hub to refresh its event views.
                    EventoController.Add(null, 1, dispositivo.tipo_id, dispositivo.serial, receptorSaida.receptor.modulo_id, receptorSaida.receptor.receptor_numero, receptorSaida.receptor.receptor_tipo, receptorSaida.numero, dataPassagem, true, guaritaController.GetGuarita());
                    IntegradorHub.AtualizarEventos();
                    // A credential that was outside or unknown is marked inside with a new entry
                    // time. A credential already inside keeps its earlier entry time.
                    if (dispositivo.dentro_condominio == null || dispositivo.dentro_condominio == false)
                    {
                        dispositivo.dentro_condominio = true;
                        dispositivo.dt_ultima_entrada = DateTime.Now;
                        cdb.SaveChanges();
                    }
                    // With marcarSaida the credential is then flipped to outside in a second save.
                    // A credential that was outside therefore ends outside with both its entry and
                    // exit times stamped.
                    if (marcarSaida)
                    {
                        dispositivo.dentro_condominio = false;
                        dispositivo.dt_ultima_saida = DateTime.Now;
                        cdb.SaveChanges();
                        if (dispositivo.visitante_id_local != null)
                        {
                            // Only an occurrence still open for the visitor is closed, under the
                            // automatic-registration person.
                            var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(dispositivo.visitante_id_local.GetValueOrDefault());
                            if (ocorrencia != null)
                            {
                                OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, GlobalVariables.PESSOA_REGISTRO_AUTOMATICO, null, false, true);
                            }
                        }
                    }
                    // Without a linked visitor, the access authorization is opened through the hub
                    // on a background task, so this method returns without waiting for it.
                    if (dispositivo.visitante_id_local == null)
                    {
                        var visitante = cdb.AutorizacaoAcesso.Where(x => x.id_local == dispositivo.autorizacao_acesso_id_local).Select(x => x.visitante).FirstOrDefault();
                        Task.Factory.StartNew(() => IntegradorHub.AbrirAcessoAutorizacao(dispositivo.autorizacao_acesso_id_local));
                    }
                }
                else if (receptorSaida.receptor.modulo.modulo_tipo_id == (int)ModuloTipo.CATRACA)
                {
                    var moduloAcionamento = receptorSaida.receptor.modulo;
                    // Catraca controllers are matched by ip and string port, as in the guarita
                    // branch.
                    var catraca = GlobalVariables.listCatracaController.FirstOrDefault(x => x.GetCatraca().Ip == moduloAcionamento.ip && x.GetCatraca().Porta == moduloAcionamento.porta.ToString());
                    if (catraca == null)
                    {
                        LogManager.Add(modulo, LogTipo.NEGADO, "Não foi possível acionar a saída configurada - Controladora não está ativa no sistema");
                    }
                    else
                    {
                        var rmc = catraca.GetCatraca();
                        // When ID_CONDOMINIO equals 441, the relay of receptorSaida is pulsed with
                        // identification, and the mode c and p checks below are skipped.
                        if (GlobalVariables.ID_CONDOMINIO == 441)
                        {
                            catraca.AcionarSaidaComIdentificacao(dispositivo, (byte)moduloAcionamento.indice, (byte)receptorSaida.rele);
                            LogManager.Add(rmc, LogTipo.AUTORIZADO, "Liberada passagem com serial " + dispositivo.serial + " no rele " + receptorSaida.rele);
                        }else if (rmc.ModoCatraca.ToLower() == "c")
                        {
                            // In mode c, compared case-insensitively, the relay comes from the
                            // controller's configured outputs and not from receptorSaida. When
                            // both entry and exit outputs are set, dentro_condominio true picks
                            // the exit output, and false or null picks the entry output. The
                            // credential's grupo must be linked to the picked output, or the
                            // passage is denied.
                            if(rmc.ReceptorSaidaSaida != null && rmc.ReceptorSaidaEntrada != null)
                            {
                                if (dispositivo.dentro_condominio == true)
                                {
                                    if (rmc.ReceptorSaidaSaida != null)
                                    {
                                        // For example, a credential in grupo 7 passes the exit
                                        // only if a ReceptorSaidaGrupo row pairs grupo 7 with the
                                        // exit output's receptor_saida.
                                        if (cdb.ReceptorSaidaGrupo.Any(x => x.grupo_id == dispositivo.grupo_id && x.receptor_saida_id == rmc.ReceptorSaidaSaida.receptor_saida))
                                        {
                                            catraca.AcionarSaidaComIdentificacao(dispositivo, (byte)moduloAcionamento.indice, (byte)rmc.ReceptorSaidaSaida.rele);
                                            LogManager.Add(rmc, LogTipo.AUTORIZADO, "Liberada passagem no modo catraca com serial " + dispositivo.serial);
                                        }
                                        else
                                        {
                                            LogManager.AddErroPassagem(rmc, LogTipo.NEGADO, "Negada passagem para dispositivo com serial " + dispositivo.serial + ": saída ou grupo não configurados");
                                        }
                                    }
                                    else
                                    {
                                        LogManager.AddErroPassagem(rmc, LogTipo.NEGADO, "Negada passagem para dispositivo com serial " + dispositivo.serial + ": saída ou grupo não configurados");
                                    }
                                }
                                else
                                {
                                    if (rmc.ReceptorSaidaEntrada != null)
                                    {
                                        if (cdb.ReceptorSaidaGrupo.Any(x => x.grupo_id == dispositivo.grupo_id && x.receptor_saida_id == rmc.ReceptorSaidaEntrada.receptor_saida))
                                        {
                                            catraca.AcionarSaidaComIdentificacao(dispositivo, (byte)moduloAcionamento.indice, (byte)rmc.ReceptorSaidaEntrada.rele);
                                            LogManager.Add(rmc, LogTipo.AUTORIZADO, "Liberada passagem no modo catraca com serial " + dispositivo.serial);
                                        }
                                        else
                                        {
                                            LogManager.AddErroPassagem(rmc, LogTipo.NEGADO, "Negada passagem para dispositivo com serial " + dispositivo.serial + ": saída ou grupo não configurados");
                                        }
                                    }
                                    else
                                    {
                                        LogManager.AddErroPassagem(rmc, LogTipo.NEGADO, "Negada passagem para dispositivo com serial " + dispositivo.serial + ": saída ou grupo não configurados");
                                    }
                                }
                            }
                            else if(rmc.ReceptorSaidaAmbos != null)
                            {
                                // When entry and exit outputs aren't both set, a single output
                                // serving both directions is pulsed, with no group check.
                                LogManager.Add(rmc, LogTipo.AUTORIZADO, "Liberando passagem para saída " + rmc.ReceptorSaidaAmbos.rele + " índice " + moduloAcionamento.indice + " dispositivo " +  dispositivo.dispositivo.GetValueOrDefault());
                                catraca.AcionarSaidaComIdentificacao(dispositivo, (byte)moduloAcionamento.indice, (byte)rmc.ReceptorSaidaAmbos.rele);
                                LogManager.Add(rmc, LogTipo.AUTORIZADO, "Liberada passagem no modo catraca com serial " + dispositivo.serial);
                            }
                            else
                            {                        
                                LogManager.AddErroPassagem(rmc, LogTipo.NEGADO, "Negada passagem para dispositivo com serial " + dispositivo.serial + ": não há saídas configuradas");
                            }
                        }
                        else if (moduloAcionamento.modo_catraca.ToLower() == "p")
                        {
                            // Mode p is read from the module record's modo_catraca rather than the
                            // controller, and it pulses receptorSaida's relay. Only this catraca
                            // mode records an event: typed SAIDA, with receptor 1, kind STR and
                            // output 1.
                            LogManager.Add(catraca.GetCatraca(), LogTipo.AUTORIZADO, "Liberada passagem no modo porta com serial " + dispositivo.serial);
                            catraca.AcionarSaidaComIdentificacao(dispositivo, (byte)moduloAcionamento.indice, (byte)receptorSaida.rele);

                            EventoController.Add(null, 1, (int)TipoDispositivo.SAIDA, dispositivo.serial, moduloAcionamento.modulo, 1, "STR", 1, DateTime.Now, true, catraca.GetCatraca());
                            IntegradorHub.AtualizarEventos();
                        }
                        else
                        {
                            LogManager.AddErroPassagem(catraca.GetCatraca(), LogTipo.NEGADO, "Negada passagem para dispositivo com serial " + dispositivo.serial + ": Modo controladora inválido");
                        }
                    }
                    // This runs for any credential without a linked visitor, whether or not a
                    // catraca was found or the pulse allowed.
                    if (dispositivo.visitante_id_local == null)
                    {
                        Task.Factory.StartNew(() => IntegradorHub.AbrirAcessoAutorizacao(dispositivo.autorizacao_acesso_id_local));
                    }
                }
                else
                {
                    LogManager.AddErroPassagem(modulo, LogTipo.NEGADO, "Tipo de módulo atualmente não suportado: Módulo - " + receptorSaida.receptor.modulo_id);
                }
            }
        }

        /// <summary>
        /// Triggers an output on request (virtual button, operator, web or service command, or a linked
        /// output): drives its relay on the controller of the output's module, with tempo_acionamento in seconds
        /// where the module takes one. With envia_comando_dispositivo the trigger is recorded as a button event
        /// for the given credential and holder, with the operator (usuarioId, a pessoa id_local) in its
        /// description, and sent on to the web service.
        /// </summary>
        public static void AcionarSaida(int saidaId, int? dispositivoAcionamento = null, bool envia_comando_dispositivo = true, int? tempo_acionamento = null,
            int? moradorIdLocal = null, int? visitanteIdLocal = null, int? autorizacaoIdLocal = null, int? usuarioId = null)
        {
            // Any exception in lookup, relay or event recording is caught and logged with its
            // message and stack trace instead of reaching the caller.
            try
            {
                using (var cdb = new IntegradorDbContext())
                {
                    // Include loads the output's receptor and module in the same query.
                    var receptorSaida = cdb.ReceptorSaida.Include(x => x.receptor.modulo).FirstOrDefault(x => x.receptor_saida == saidaId);
                    if (receptorSaida == null)
                    {
                        LogManager.Add(null, LogTipo.NEGADO, "Saída " + saidaId + " não encontrada para acionamento");
                        return;
                    }
                    var modulo = receptorSaida.receptor.modulo;
                    // A null result covers both a module with no running controller and a type
                    // AcionarRele has no case for. Either way a denial is logged and no event is
                    // recorded.
                    IModulo moduloAcionado = AcionarRele(modulo, receptorSaida, tempo_acionamento);
                    if (moduloAcionado == null)
                    {
                        LogManager.Add(null, LogTipo.NEGADO, "Não foi possível acionar a saída " + receptorSaida.nome + " - módulo " + modulo.modulo + " não está ativo no sistema ou não é acionável");
                        return;
                    }
                    LogManager.Add(moduloAcionado, LogTipo.AUTORIZADO, "Saída " + receptorSaida.nome + " acionada");

                    if (envia_comando_dispositivo)
                    {
                        // The credential and the operator are loaded only when their ids are
                        // given. The explicit moradorIdLocal, visitanteIdLocal and
                        // autorizacaoIdLocal override the credential's own links. For example, a
                        // null morador argument with a credential tied to morador 12 records 12.
                        var dispositivo = dispositivoAcionamento != null ? cdb.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoAcionamento) : null;
                        var usuario = usuarioId != null ? cdb.Pessoa.FirstOrDefault(x => x.id_local == usuarioId) : null;
                        // Without a credential, the event carries tipo 0 and a null serial.
                        EventoController.Add((int)EventoTipoGeral.BOTOEIRA, null, dispositivo?.tipo_id ?? 0, dispositivo?.serial, modulo.modulo, receptorSaida.receptor.receptor_numero,
                            receptorSaida.receptor.receptor_tipo, receptorSaida.numero, DateTime.Now, true, moduloAcionado, receptorSaida.receptor_id, receptorSaida.receptor_saida,
                            dispositivo?.id_local, dispositivo?.dispositivo, moradorIdLocal ?? dispositivo?.morador_id_local, dispositivo?.morador_id,
                            usuario != null ? "Acionado por " + usuario.nome : null,
                            visitanteIdLocal: visitanteIdLocal ?? dispositivo?.visitante_id_local, AutorizacaoIdLocal: autorizacaoIdLocal ?? dispositivo?.autorizacao_acesso_id_local);
                        IntegradorHub.AtualizarEventos();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao acionar a saída " + saidaId + ": " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drives the output's relay on the running controller of its module and returns that module, or null
        /// when no controller of the module runs or the module type has no relay.
        /// </summary>
        private static IModulo AcionarRele(Modulo modulo, ReceptorSaida receptorSaida, int? tempoAcionamento)
        {
            // The port is compared as a string in the lookups that match by ip and port.
            string porta = modulo.porta.ToString();
            switch (modulo.modulo_tipo_id)
            {
                // For modulo_tipo_id 1, a given tempoAcionamento goes through the advanced
                // command, cast to byte. Without it, the plain command is used with the receptor
                // index minus one.
                case 1:
                    var guarita = GlobalVariables.listGuaritaController?.FirstOrDefault(x => x.GetGuarita().Ip == modulo.ip && x.GetGuarita().Porta == porta);
                    if (guarita == null) return null;
                    // Same receptor_tipo mapping as on the credential path: TP, TX, otherwise
                    // Leitor.
                    var tipo = receptorSaida.receptor.receptor_tipo == "TP" ? TipoDispositivo.Telaprox
                        : receptorSaida.receptor.receptor_tipo == "TX" ? TipoDispositivo.CONTROLE : TipoDispositivo.Leitor;
                    if (tempoAcionamento != null)
                        guarita.AcionarSaidaAvancado(tipo, receptorSaida.receptor.receptor_numero - 1, receptorSaida.rele, true, (byte)tempoAcionamento.Value);
                    else
                        guarita.AcionarSaida(tipo, receptorSaida.receptor.receptor_numero - 1, receptorSaida.rele, true);
                    return guarita.GetGuarita();
                case 10:
                    var biometria = GlobalVariables.listBiometriaIpController?.FirstOrDefault(x => x.GetBiometriaIp().Ip == modulo.ip && x.GetBiometriaIp().Porta == porta);
                    if (biometria == null) return null;
                    // This module opens its door with no relay number or time.
                    biometria.OpenDoor();
                    return biometria.GetBiometriaIp();
                case 20:
                    var catraca = GlobalVariables.listCatracaController?.FirstOrDefault(x => x.GetCatraca().Ip == modulo.ip && x.GetCatraca().Porta == porta);
                    if (catraca == null) return null;
                    // A null indice is sent as 0, and a missing time as 0.
                    catraca.AcionarSaida((byte)modulo.indice.GetValueOrDefault(), (byte)receptorSaida.rele, tempoAcionamento ?? 0);
                    return catraca.GetCatraca();
                case 40:
                    // Matched by module id instead of ip and port; the relay is cast to short.
                    var controlId = GlobalVariables.listControlIdController?.FirstOrDefault(x => x.GetControladoraControlId().ModuloId == modulo.modulo);
                    if (controlId == null) return null;
                    controlId.AcionarRele((short)receptorSaida.rele);
                    return controlId.GetControladoraControlId();
                case 100:
                    // Types 100, 102 and 204 find their controllers through ModuloController by ip
                    // and port instead of a GlobalVariables list.
                    var controladora = ModuloController.GetIntelbrasControladoraController(modulo.ip, porta);
                    if (controladora == null) return null;
                    controladora.AcionarRele(receptorSaida.rele);
                    return controladora.GetControladora();
                case 102:
                    var ct3000 = ModuloController.GetIntelbrasCt3000Controller(modulo.ip, porta);
                    if (ct3000 == null) return null;
                    ct3000.AcionarSaida(receptorSaida.rele);
                    return ct3000.GetIntelbrasCt3000();
                case 204:
                    var xpe = ModuloController.getXpeController(modulo.ip, porta);
                    if (xpe == null) return null;
                    xpe.AcionarRele(receptorSaida.rele);
                    return xpe.GetXpeIntelbras();
                case 140:
                case 141:
                    // Types 140 and 141 share the first controller in listVirdiModuloController,
                    // which must know the module by its id. The controladora type pulses the
                    // output's numero; the other type pulses the module as a whole.
                    var virdi = GlobalVariables.listVirdiModuloController?.FirstOrDefault();
                    var virdiModulo = virdi?.GetVirdiModuloByModuloId(modulo.modulo);
                    if (virdiModulo == null) return null;
                    if (modulo.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA)
                        virdi.AcionarSaidaMCP(modulo.modulo, receptorSaida.numero);
                    else
                        virdi.AcionarSaida(modulo.modulo);
                    return virdiModulo;
                case 190:
                    // Liga e desliga depois do tempo de acionamento (5 segundos sem ele), como a lâmpada de correspondência.
                    var sonoff = GlobalVariables.listsonoffController?.FirstOrDefault(x => x.sonoff.ModuloId == modulo.modulo);
                    if (sonoff == null) return null;
                    sonoff.SonoffAcionar(true);
                    // The switch-off is scheduled without waiting, so the method returns while the
                    // device is still on.
                    Task.Delay(TimeSpan.FromSeconds(tempoAcionamento ?? 5)).ContinueWith(t => sonoff.SonoffAcionar(false));
                    return sonoff.sonoff;
                case 202:
                    var arduino = GlobalVariables.listarduinoController?.FirstOrDefault(x => x.arduino.ModuloId == modulo.modulo);
                    if (arduino == null) return null;
                    // This uses the output's numero, not its rele.
                    arduino.ArduinoAcionar(receptorSaida.numero);
                    return arduino.arduino;
                case 206:
                    var mio400 = GlobalVariables.listMio400Controller?.FirstOrDefault(x => x.mio400.ModuloId == modulo.modulo);
                    if (mio400 == null) return null;
                    // Passes the time, 5 when none is given, and the output's numero.
                    mio400.Mio400Acionar(tempoAcionamento ?? 5, receptorSaida.numero);
                    return mio400.mio400;
                // Unknown types return null, which the caller logs as not active or not
                // triggerable.
                default:
                    return null;
            }
        }
    }
}
