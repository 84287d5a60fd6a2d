/*
 * Keeps the in-memory device registry in step with the active Modulo rows in the database. The
 * registry is made of the GlobalVariables lists of device models and their controller lists. A
 * removal pass runs first: for each device type, entries with no active row of that type at the
 * same ip and port are unregistered, their controller is taken out of its list, and the removal is
 * logged. An add pass then walks every active row. It refreshes or skips an entry that already
 * matches, and otherwise builds the model and its controller, starts the connection and registers
 * both. Because removal runs first, a row whose ip or port changed drops the old entry and creates
 * a new one in the same call.
 */
using AForge.Video.DirectShow;
using Fenlaza.IDKit;
using MiveMex.Controller;
using MiveMex.Controller.ControlId;
using MiveMex.Controller.Hikvision;
using MiveMex.Controller.Intelbras;
using MiveMex.Controller.Virdi;
using MiveMex.Controller.COMControllers;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Model.Modulo.Motorola;
using MiveMex.Model.Modulo.Virdi;
using MiveMex.ServerListener;
using MiveMex.Support;
using NmeaParser;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Web.Services.Discovery;
using System.Windows.Forms;
using System.Xml.Serialization;
using GuaritaController = Integrador.Controller.Nice.GuaritaController;
using CatracaController = Integrador.Controller.CatracaController;
using LeitorCodBarrasController = Integrador.Controller.Nice.LeitorCodBarrasController;
using IntelbrasBiometriaController = Integrador.Controller.Intelbras.IntelbrasBiometriaController;
using IntelbrasControladoraController = Integrador.Controller.IntelbrasControladoraController;
using HikvisionFacialController = Integrador.Controller.Hikvision.HikvisionFacialController;
using IntelbrasFacialController = Integrador.Controller.Intelbras.IntelbrasFacialController;
using MotorolaCameraController = Integrador.Controller.Motorola.MotorolaCameraController;
using EModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace MiveMex
{
    public partial class FormHome : Form
    {
        private void ConfigurarModulos()
        {
            // This snapshot of the active rows drives both passes, so every decision in this call
            // is made against one consistent view of the table.
            List<Modulo> listModulos;
            using (IntegradorDbContext ctx = new IntegradorDbContext())
            {
                // ToList runs the query before the context is disposed at the end of the using
                // block. The lambdas below then query this in-memory list, not the database.
                listModulos = ctx.Modulo.Where(x => x.ativo).ToList();
            }

            // Removal pass. Each block runs only when its type's check is true, so the lists it
            // reads are the ones the add pass below fills.
            if (GlobalVariables.BiometriaIpAtiva())
            {
                // A biometria entry survives only if some active BIOMETRIA row has the same ip and
                // a porta whose ToString text equals the stored Porta string. The result is copied
                // with ToList because the loop below removes from listBiometrias. Removing while a
                // lazy Where is still enumerating that list would throw InvalidOperationException.
                List<BiometriaIp> listBiometriasRemover = GlobalVariables.listBiometrias.Where(biometria => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA && modulo.ip == biometria.Ip && modulo.porta.ToString() == biometria.Porta)).ToList();

                foreach (BiometriaIp biometria in listBiometriasRemover)
                {
                    // The controller is looked up by the same ip and port pair. A null result
                    // means no controller was registered for this device, and then only the model
                    // entry and the log line are handled.
                    BiometriaIpController biometriaController = GetBiometriaIpController(biometria.Ip, biometria.Porta);
                    // The controller is taken out of the list and disconnected, like the other device
                    // types below.
                    if (biometriaController != null)
                    {
                        GlobalVariables.listBiometriaIpController.Remove(biometriaController);
                        biometriaController.desconectar();
                    }
                    // The model leaves listBiometrias whether or not a controller was found. A
                    // later add pass therefore treats a returning row at this address as new.
                    GlobalVariables.listBiometrias.Remove(biometria);
                    LogManager.Add(biometria, LogTipo.INFORMACAO, $"Biometria com ip {biometria.Ip} e porta {biometria.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.ModuloGuaritaAtivo())
            {
                // Same matching rule as for biometrias, restricted to GUARITA rows, and again
                // snapshotted with ToList before the loop mutates listGuaritas.
                List<Guarita> listGuaritaRemover = GlobalVariables.listGuaritas.Where(guarita => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA && modulo.ip == guarita.Ip && modulo.porta.ToString() == guarita.Porta)).ToList();

                foreach (Guarita guarita in listGuaritaRemover)
                {
                    GuaritaController guaritaController = GetGuaritaController(guarita.Ip, guarita.Porta);
                    // For this type the controller is only taken out of listGuaritaController; no
                    // disconnect or Dispose call is made on it here.
                    if (guaritaController != null) GlobalVariables.listGuaritaController.Remove(guaritaController);
                    GlobalVariables.listGuaritas.Remove(guarita);
                    LogManager.Add(guarita, LogTipo.INFORMACAO, $"Módulo Guarita com ip {guarita.Ip} e porta {guarita.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.ControladoraCatracaAtiva())
            {
                // CATRACA rows are matched on ip and the port text, the same way as the other
                // types.
                List<ControladoraCatraca> listCatracasRemover = GlobalVariables.listCatracas.Where(catraca => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA && modulo.ip == catraca.Ip && modulo.porta.ToString() == catraca.Porta)).ToList();

                foreach (ControladoraCatraca catraca in listCatracasRemover)
                {
                    CatracaController catracaController = GetCatracaController(catraca.Ip, catraca.Porta);
                    if (catracaController != null)
                    {
                        GlobalVariables.listCatracaController.Remove(catracaController);
                        // Dispose runs after the controller has left listCatracaController.
                        // Anything walking that list afterwards will not reach the disposed
                        // instance.
                        catracaController.Dispose();
                    }
                    GlobalVariables.listCatracas.Remove(catraca);
                    LogManager.Add(catraca, LogTipo.INFORMACAO, $"Catraca com ip {catraca.Ip} e porta {catraca.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.ControlIdAtiva())
            {
                // Control iD controllers are matched against CONTROLADORA_CONTROLID rows only. A
                // row of another type at the same address does not keep the entry alive.
                List<ControladoraControlId> listControlIdsRemover = GlobalVariables.listControladoraControlId.Where(controlId => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.CONTROLADORA_CONTROLID && modulo.ip == controlId.Ip && modulo.porta.ToString() == controlId.Porta)).ToList();

                foreach (ControladoraControlId controlId in listControlIdsRemover)
                {
                    ControlIdController controlIdController = GetControlIdController(controlId.Ip, controlId.Porta);
                    if (controlIdController != null)
                    {
                        GlobalVariables.listControlIdController.Remove(controlIdController);
                        controlIdController.Dispose();
                    }
                    GlobalVariables.listControladoraControlId.Remove(controlId);
                    // Unlike the other log lines, this message carries no ip or port. The entry
                    // object passed as the first argument is the only link to the device.
                    LogManager.Add(controlId, LogTipo.INFORMACAO, "Controladora removida", DateTime.Now);
                }
            }

            if (GlobalVariables.LeitorCodBarrasAtivo())
            {
                // Barcode readers are matched against LEITOR_COD_BARRAS rows. The removal also
                // covers readers that were started in listener mode by the add pass.
                List<LeitorCodBarras> listLeitorCodBarrasRemover = GlobalVariables.listLeitorCodBarras.Where(leitorCodBarras => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.LEITOR_COD_BARRAS && modulo.ip == leitorCodBarras.Ip && modulo.porta.ToString() == leitorCodBarras.Porta)).ToList();

                foreach (LeitorCodBarras leitorCodBarras in listLeitorCodBarrasRemover)
                {
                    LeitorCodBarrasController leitorCodBarrasController = GetLeitorCodBarrasController(leitorCodBarras.Ip, leitorCodBarras.Porta);
                    if (leitorCodBarrasController != null)
                    {
                        GlobalVariables.listLeitorCodBarrasController.Remove(leitorCodBarrasController);
                        leitorCodBarrasController.Dispose();
                    }
                    GlobalVariables.listLeitorCodBarras.Remove(leitorCodBarras);
                    LogManager.Add(leitorCodBarras, LogTipo.INFORMACAO, $"Leitor de código de barras com ip {leitorCodBarras.Ip} e porta {leitorCodBarras.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasCameraAtiva())
            {
                // Intelbras cameras follow the same remove, dispose and forget sequence, keyed by
                // INTELBRAS_CAMERA rows.
                List<IntelbrasCamera> listIntelbrasCameraRemover = GlobalVariables.listIntelbrasCamera.Where(intelbrasCamera => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CAMERA && modulo.ip == intelbrasCamera.Ip && modulo.porta.ToString() == intelbrasCamera.Porta)).ToList();

                foreach (IntelbrasCamera intelbrasCamera in listIntelbrasCameraRemover)
                {
                    IntelbrasCameraController intelbrasCameraController = GetIntelbrasCameraController(intelbrasCamera.Ip, intelbrasCamera.Porta);
                    if (intelbrasCameraController != null)
                    {
                        GlobalVariables.listIntelbrasCameraController.Remove(intelbrasCameraController);
                        intelbrasCameraController.Dispose();
                    }
                    GlobalVariables.listIntelbrasCamera.Remove(intelbrasCamera);
                    LogManager.Add(intelbrasCamera, LogTipo.INFORMACAO, $"Câmera Intelbras com ip {intelbrasCamera.Ip} e porta {intelbrasCamera.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasBiometriaAtiva())
            {
                // Intelbras biometria entries are matched only against INTELBRAS_BIOMETRIA rows,
                // independently of the generic BIOMETRIA list handled above.
                List<IntelbrasBiometria> listIntelbrasBiometriaRemover = GlobalVariables.listIntelbrasBiometria.Where(intelbrasBiometria => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_BIOMETRIA && modulo.ip == intelbrasBiometria.Ip && modulo.porta.ToString() == intelbrasBiometria.Porta)).ToList();

                foreach (IntelbrasBiometria intelbrasBiometria in listIntelbrasBiometriaRemover)
                {
                    IntelbrasBiometriaController intelbrasBiometriaController = GetIntelbrasBiometriaController(intelbrasBiometria.Ip, intelbrasBiometria.Porta);
                    if (intelbrasBiometriaController != null)
                    {
                        GlobalVariables.listIntelbrasBiometriaController.Remove(intelbrasBiometriaController);
                        intelbrasBiometriaController.Dispose();
                    }
                    GlobalVariables.listIntelbrasBiometria.Remove(intelbrasBiometria);
                    LogManager.Add(intelbrasBiometria, LogTipo.INFORMACAO, $"Biometria Intelbras com ip {intelbrasBiometria.Ip} e porta {intelbrasBiometria.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasControladoraAtiva())
            {
                // INTELBRAS_CONTROLADORA rows keep their entries alive; everything else at a
                // listed address is dropped.
                List<IntelbrasControladora> listIntelbrasControladoraRemover = GlobalVariables.listIntelbrasControladora.Where(intelbrasControladora => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CONTROLADORA && modulo.ip == intelbrasControladora.Ip && modulo.porta.ToString() == intelbrasControladora.Porta)).ToList();

                foreach (IntelbrasControladora intelbrasControladora in listIntelbrasControladoraRemover)
                {
                    IntelbrasControladoraController intelbrasControladoraController = GetIntelbrasControladoraController(intelbrasControladora.Ip, intelbrasControladora.Porta);
                    if (intelbrasControladoraController != null)
                    {
                        GlobalVariables.listIntelbrasControladoraController.Remove(intelbrasControladoraController);
                        intelbrasControladoraController.Dispose();
                    }
                    GlobalVariables.listIntelbrasControladora.Remove(intelbrasControladora);
                    LogManager.Add(intelbrasControladora, LogTipo.INFORMACAO, $"Controladora Intelbras com ip {intelbrasControladora.Ip} e porta {intelbrasControladora.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.HikvisionFacialAtivo())
            {
                // Hikvision facial entries are matched on HIKVISION_FACIAL rows before their
                // controller is disposed.
                List<HikvisionFacial> listHikvisionFacialRemover = GlobalVariables.listHikvisionFacial.Where(hikvisionFacial => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.HIKVISION_FACIAL && modulo.ip == hikvisionFacial.Ip && modulo.porta.ToString() == hikvisionFacial.Porta)).ToList();

                foreach (HikvisionFacial facial in listHikvisionFacialRemover)
                {
                    HikvisionFacialController hikvisionFacialController = GetHikvisionFacialController(facial.Ip, facial.Porta);
                    if (hikvisionFacialController != null)
                    {
                        GlobalVariables.listHikvisionFacialController.Remove(hikvisionFacialController);
                        hikvisionFacialController.Dispose();
                    }
                    GlobalVariables.listHikvisionFacial.Remove(facial);
                    LogManager.Add(facial, LogTipo.INFORMACAO, $"Facial com ip {facial.Ip} e porta {facial.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasFacialAtivo())
            {
                // Intelbras facial entries use the same ip and port matching rule, keyed by
                // INTELBRAS_FACIAL rows.
                List<IntelbrasFacial> listIntelbrasFacialRemover = GlobalVariables.listIntelbrasFacial.Where(intelbrasFacial => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_FACIAL && modulo.ip == intelbrasFacial.Ip && modulo.porta.ToString() == intelbrasFacial.Porta)).ToList();

                foreach (IntelbrasFacial intelbrasFacial in listIntelbrasFacialRemover)
                {
                    IntelbrasFacialController intelbrasFacialController = GetIntelbrasFacialController(intelbrasFacial.Ip, intelbrasFacial.Porta);
                    if (intelbrasFacialController != null)
                    {
                        GlobalVariables.listIntelbrasFacialController.Remove(intelbrasFacialController);
                        intelbrasFacialController.Dispose();
                    }
                    GlobalVariables.listIntelbrasFacial.Remove(intelbrasFacial);
                    LogManager.Add(intelbrasFacial, LogTipo.INFORMACAO, $"Facial com ip {intelbrasFacial.Ip} e porta {intelbrasFacial.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.MotorolaCameraAtiva())
            {
                // Motorola cameras are matched on MOTOROLA_CAMERA rows. Their controller is
                // disposed just like the other camera types.
                List<MotorolaCamera> listMotorolaCameraRemover = GlobalVariables.listMotorolaCamera.Where(motorolaCamera => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)EModuloTipo.MOTOROLA_CAMERA && modulo.ip == motorolaCamera.Ip && modulo.porta.ToString() == motorolaCamera.Porta)).ToList();

                foreach (MotorolaCamera motorolaCamera in listMotorolaCameraRemover)
                {
                    MotorolaCameraController motorolaCameraController = GetMotorolaCameraController(motorolaCamera.Ip, motorolaCamera.Porta);
                    if (motorolaCameraController != null)
                    {
                        GlobalVariables.listMotorolaCameraController.Remove(motorolaCameraController);
                        motorolaCameraController.Dispose();
                    }
                    GlobalVariables.listMotorolaCamera.Remove(motorolaCamera);
                    LogManager.Add(motorolaCamera, LogTipo.INFORMACAO, $"Câmera com ip {motorolaCamera.Ip} e porta {motorolaCamera.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.VirdiModuloAtivo())
            {
                // A Virdi entry is kept if a row of either Virdi type exists at its address. A
                // device whose row switches between VIRDI_BIOMETRIA and VIRDI_CONTROLADORA at the
                // same ip and port is therefore neither removed here nor re-added below.
                List<VirdiModulo> listVirdiModuloRemover = GlobalVariables.listVirdiModulo.Where(virdiModulo => !listModulos.Any(modulo => (modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_CONTROLADORA) && modulo.ip == virdiModulo.Ip && modulo.porta.ToString() == virdiModulo.Porta)).ToList();

                foreach (VirdiModulo virdiModulo in listVirdiModuloRemover)
                {
                    GlobalVariables.listVirdiModulo.Remove(virdiModulo);
                    // All Virdi devices share one controller. It is disconnected only after the
                    // last Virdi device has gone; while any Virdi device remains, the shared
                    // connection stays up. The controller list is then cleared to null, so the add
                    // branch below makes a new controller when a Virdi row comes back.
                    if (!GlobalVariables.listVirdiModulo.Any() && GlobalVariables.listVirdiModuloController != null && GlobalVariables.listVirdiModuloController.Any()) { GlobalVariables.listVirdiModuloController.FirstOrDefault().Disconnect(); GlobalVariables.listVirdiModuloController = null; }
                    LogManager.Add(virdiModulo, LogTipo.INFORMACAO, $"Módulo com ip {virdiModulo.Ip} e porta {virdiModulo.Porta} removido", DateTime.Now);
                }
            }

            // Add pass. Each row is dispatched on modulo_tipo_id. A type not named in any branch
            // is ignored, and two rows with the same type, ip and port yield one entry, because
            // the second finds the first already listed.
            foreach (Modulo modulo in listModulos)
            {
                if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                {
                    // An existing entry is found by Ip and the port text. For a guarita only
                    // ValidacaoOnline is refreshed from the row; atz_receptor and the module
                    // number are read only when the entry is first created.
                    if (GlobalVariables.ModuloGuaritaAtivo() && GlobalVariables.listGuaritas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // FirstOrDefault cannot be null here, because the Any in the condition
                        // just found the same match. A null validacao_online becomes false through
                        // GetValueOrDefault.
                        GlobalVariables.listGuaritas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault().ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                    else
                    {
                        // The comparison atz_receptor == true turns a null column into false, so
                        // only an explicit true enables it.
                        Guarita guarita = new Guarita(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.atz_receptor == true, modulo.validacao_online.GetValueOrDefault());
                        // The list is replaced with a new one only when the type's check is false.
                        // Otherwise the new entry is appended to the existing list.
                        if (!GlobalVariables.ModuloGuaritaAtivo()) GlobalVariables.listGuaritas = new List<Guarita>();
                        GlobalVariables.listGuaritas.Add(guarita);
                        LogManager.Add(guarita, LogTipo.INFORMACAO, $"Módulo guarita configurado com ip {modulo.ip} e porta {modulo.porta.ToString()}", DateTime.Now);
                        GuaritaController guaritaController = new GuaritaController(guarita);
                        // Conectar runs on a thread-pool task. The controller is registered in the
                        // next lines right away, so being in listGuaritaController does not mean
                        // the connection has finished.
                        Task.Factory.StartNew(() => { guaritaController.Conectar(); });
                        if (GlobalVariables.listGuaritaController == null) GlobalVariables.listGuaritaController = new List<GuaritaController>();
                        GlobalVariables.listGuaritaController.Add(guaritaController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                {
                    // For an existing biometria only ValidacaoOnline is refreshed; cartao_virtual
                    // and id_biometria are read only on creation.
                    if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault().ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                    else
                    {
                        // id_biometria.Value requires the row to have that column set; a null
                        // value throws InvalidOperationException before anything is added.
                        BiometriaIp biometriaIp = new BiometriaIp(modulo.id_biometria.Value, modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.cartao_virtual.GetValueOrDefault());
                        if (!GlobalVariables.BiometriaIpAtiva()) GlobalVariables.listBiometrias = new List<BiometriaIp>();
                        GlobalVariables.listBiometrias.Add(biometriaIp);
                        LogManager.Add(biometriaIp, LogTipo.INFORMACAO, $"Biometria com ip {biometriaIp.Ip} e porta {biometriaIp.Porta} adicionada", DateTime.Now);
                        BiometriaIpController pluginBiometriaIp = new BiometriaIpController(biometriaIp);
                        // Unlike the other types, the connection is made on this thread. The
                        // controller is registered only if ConectarCommandProtocol returns true.
                        // False comes only after the controller's own retry loop has connected,
                        // so that controller is disconnected and the device taken out of
                        // listBiometrias again; a later call connects once more and registers it.
                        if (pluginBiometriaIp.ConectarCommandProtocol())
                        {
                            // The controller list is created on first use, so it can still be null
                            // before any biometria has ever connected.
                            if (GlobalVariables.listBiometriaIpController == null) GlobalVariables.listBiometriaIpController = new List<BiometriaIpController>();
                            GlobalVariables.listBiometriaIpController.Add(pluginBiometriaIp);
                        }
                        else
                        {
                            pluginBiometriaIp.desconectar();
                            GlobalVariables.listBiometrias.Remove(biometriaIp);
                        }
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA)
                {
                    // An existing turnstile gets three fields refreshed: ValidacaoOnline, Indice
                    // and ControlaAtestados. tipo_controle, modo_catraca and the exit receptors
                    // are only read when the turnstile is first created.
                    if (GlobalVariables.ControladoraCatracaAtiva() && GlobalVariables.listCatracas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        ControladoraCatraca controladoraCatraca = GlobalVariables.listCatracas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault();
                        controladoraCatraca.ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                        controladoraCatraca.Indice = modulo.indice.GetValueOrDefault();
                        controladoraCatraca.ControlaAtestados = modulo.controla_atestado;
                    }
                    else
                    {
                        // A second short-lived context loads the exit receptors for this module.
                        // They are kept only when both the ReceptorSaida and its receptor are
                        // active and the receptor's modulo_id equals this row's module number.
                        List<ReceptorSaida> listReceptorSaida = null;
                        using (IntegradorDbContext ctx = new IntegradorDbContext())
                        {
                            listReceptorSaida = ctx.ReceptorSaida.Where(recSai => recSai.receptor.modulo_id == modulo.modulo && recSai.ativo == true && recSai.receptor.ativo == true).ToList();
                        }
                        // Null indice and validacao_online become 0 and false. The receptor list
                        // loaded above is handed to the model at construction.
                        ControladoraCatraca controladoraCatraca = new ControladoraCatraca(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.indice.GetValueOrDefault(), modulo.controla_atestado, modulo.tipo_controle, modulo.modo_catraca, listReceptorSaida);
                        if (!GlobalVariables.ControladoraCatracaAtiva()) GlobalVariables.listCatracas = new List<ControladoraCatraca>();
                        GlobalVariables.listCatracas.Add(controladoraCatraca);
                        LogManager.Add(controladoraCatraca, LogTipo.INFORMACAO, $"Catraca com ip {controladoraCatraca.Ip} e porta {controladoraCatraca.Porta} adicionada", DateTime.Now);
                        // The form itself is passed to the controller, which therefore keeps a
                        // reference to this FormHome.
                        CatracaController catracaController = new CatracaController(controladoraCatraca, this);
                        Task.Factory.StartNew(() => { catracaController.Conectar(); });
                        if (GlobalVariables.listCatracaController == null) GlobalVariables.listCatracaController = new List<CatracaController>();
                        GlobalVariables.listCatracaController.Add(catracaController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.SERVIDOR)
                {
                    // The server branch has no already-configured check and runs on every call.
                    // The try block keeps a failure in it from stopping the loop; the error is
                    // logged and the next row is processed.
                    try
                    {
                        // This Servidor instance is only used when a QR code controller is built
                        // below.
                        Servidor servidor = new Servidor(modulo.ip, modulo.modulo, true);

                        // The COM device list is read from the JSON file at
                        // SERVER_COM_DEVICES_PATH. A null result leads to the else branch, which
                        // writes a default file.
                        List<Support.Config.COMDevice> COMDevices = Util.ReadFromJsonFile<List<Support.Config.COMDevice>>(GlobalVariables.SERVER_COM_DEVICES_PATH);
                        if (COMDevices != null)
                        {
                            var gpsConfiguration = COMDevices.FirstOrDefault(x => x.Type == Support.Config.COMDevice.COMType.GPS);
                            // The GPS is set up at most once per process, because
                            // GlobalVariables.GpsController is checked for null. It also needs a
                            // GPS entry with a non-blank port. Example: the default file written
                            // below has Port "", so after a first run without a file, no GPS
                            // starts until a port is filled in.
                            if (GlobalVariables.GpsController == null && gpsConfiguration != null && !String.IsNullOrWhiteSpace(gpsConfiguration.Port))
                            {
                                GlobalVariables.GpsController = new GPSController(gpsConfiguration);

                                // The SerialPort is built from the configured port name and baud
                                // rate only.
                                SerialPortDevice device = new SerialPortDevice(new SerialPort(gpsConfiguration.Port, gpsConfiguration.BaudRate));
                                // Each parsed NMEA message raised by the device is handed to this
                                // form's device_NmeaMessageReceived handler.
                                device.MessageReceived += device_NmeaMessageReceived;
                                // OpenAsync is not awaited; the outcome is logged when the open
                                // completes, so a failure is logged instead of "GPS - Conectado".
                                device.OpenAsync().ContinueWith(t => LogManager.Add(null, t.IsFaulted ? LogTipo.EXCECAO : LogTipo.INFORMACAO, t.IsFaulted ? "GPS - Erro ao conectar: " + t.Exception.GetBaseException().Message : "GPS - Conectado"));
                            }
                            // The QR code reader follows the same once-only rule as the GPS: a
                            // QR_CODE entry with a non-blank port, and no controller created yet.
                            var qrCodeConfiguration = COMDevices.FirstOrDefault(x => x.Type == Support.Config.COMDevice.COMType.QR_CODE);
                            if (qrCodeConfiguration != null && !String.IsNullOrWhiteSpace(qrCodeConfiguration.Port) && GlobalVariables.QrCodeController == null)
                            {
                                GlobalVariables.QrCodeController = new QRCodeController(servidor, qrCodeConfiguration);
                                // Unlike the GPS, the QR code controller is connected
                                // synchronously on the calling thread.
                                GlobalVariables.QrCodeController.Conectar();
                            }
                        }
                        else
                        {
                            // The default file holds one GPS and one QR_CODE entry, each with a
                            // blank port, 9600 baud, no parity, 8 data bits and one stop bit. On
                            // the next call these are read back and neither device starts because
                            // of the blank ports.
                            List<Support.Config.COMDevice> configuracaoPadrao = new List<Support.Config.COMDevice>();
                            configuracaoPadrao.Add(new Support.Config.COMDevice() { Type = Support.Config.COMDevice.COMType.GPS, Port = "", BaudRate = 9600, Parity = System.IO.Ports.Parity.None, Databits = 8, Stopbits = System.IO.Ports.StopBits.One });
                            configuracaoPadrao.Add(new Support.Config.COMDevice() { Type = Support.Config.COMDevice.COMType.QR_CODE, Port = "", BaudRate = 9600, Parity = System.IO.Ports.Parity.None, Databits = 8, Stopbits = System.IO.Ports.StopBits.One });
                            Util.WriteToJsonFile<List<Support.Config.COMDevice>>(GlobalVariables.SERVER_COM_DEVICES_PATH, configuracaoPadrao, false);
                        }

                        using (IntegradorDbContext ctx = new IntegradorDbContext())
                        {
                            // The server row is fetched again by module number in a fresh context
                            // so the change can be saved. If no row matches, moduloServidor is
                            // null, and the NullReferenceException lands in the catch below.
                            DB.Model.Modulo moduloServidor = ctx.Modulo.FirstOrDefault(x => x.modulo == modulo.modulo);
                            moduloServidor.data_ultima_interacao = DateTime.Now;
                            // Each pass through this branch stamps the row with the current time
                            // and sets sincronizado to false.
                            moduloServidor.sincronizado = false;
                            ctx.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Both the message and the stack trace go into a single log entry.
                        LogManager.Add(null, LogTipo.EXCECAO, "Erro ao configurar módulo do tipo servidor: " + ex.Message + "------" + ex.StackTrace);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.CONTROLADORA_CONTROLID)
                {
                    // For an existing Control iD controller, only ValidacaoOnline is refreshed.
                    // Server address, credentials and model stay as they were at creation.
                    if (GlobalVariables.ControlIdAtiva() && GlobalVariables.listControladoraControlId.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        GlobalVariables.listControladoraControlId.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault().ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                    else
                    {
                        // modelo.Value is cast to ControlIdModelo, so the row must carry a model;
                        // a null modelo throws before the entry is added.
                        ControladoraControlId controladoraControlId = new ControladoraControlId(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.servidor_ip, modulo.servidor_porta, modulo.login, modulo.senha, (ControlIdModelo)modulo.modelo.Value);
                        if (!GlobalVariables.ControlIdAtiva()) GlobalVariables.listControladoraControlId = new List<ControladoraControlId>();
                        GlobalVariables.listControladoraControlId.Add(controladoraControlId);
                        LogManager.Add(controladoraControlId, LogTipo.INFORMACAO, $"Controladora adicionada", DateTime.Now);
                        ControlIdController controlIdController = new ControlIdController(controladoraControlId);
                        Task.Factory.StartNew(() => { controlIdController.Conectar(); });
                        if (GlobalVariables.listControlIdController == null) GlobalVariables.listControlIdController = new List<ControlIdController>();
                        GlobalVariables.listControlIdController.Add(controlIdController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.IMPRESSORA)
                {
                    // An existing printer is skipped entirely, with nothing refreshed. Printers
                    // have no block in the removal pass, so this method only ever adds to
                    // listImpressoras.
                    if (GlobalVariables.ImpressoraAtiva() && GlobalVariables.listImpressoras.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    // modelo.Value is required here as well and is cast to ImpressoraModelo.
                    ImpressoraIp impressora = new ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, (ImpressoraModelo)modulo.modelo.Value);
                    if (!GlobalVariables.ImpressoraAtiva()) GlobalVariables.listImpressoras = new List<ImpressoraIp>();
                    GlobalVariables.listImpressoras.Add(impressora);
                    LogManager.Add(impressora, LogTipo.INFORMACAO, $"Impressora com ip {impressora.Ip} e porta {impressora.Porta} adicionada", DateTime.Now);
                    // Only the DIEBOLD_IT402TS model gets a controller, running KeepAlive on a
                    // task. Printers of other models are listed without any controller.
                    if (impressora.ImpressoraModelo == ImpressoraModelo.DIEBOLD_IT402TS)
                    {
                        ImpressoraController impressoraController = new ImpressoraController(impressora);
                        Task.Factory.StartNew(() => { impressoraController.KeepAlive(); });
                        if (GlobalVariables.listImpressoraController == null) GlobalVariables.listImpressoraController = new List<ImpressoraController>();
                        GlobalVariables.listImpressoraController.Add(impressoraController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.LEITOR_COD_BARRAS)
                {
                    // An existing barcode reader is skipped with continue, so changed server
                    // settings on its row are not applied until its ip or port changes.
                    if (GlobalVariables.LeitorCodBarrasAtivo() && GlobalVariables.listLeitorCodBarras.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    LeitorCodBarras leitorCodBarras = new LeitorCodBarras(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.servidor_ip, modulo.servidor_porta);
                    if (!GlobalVariables.LeitorCodBarrasAtivo()) GlobalVariables.listLeitorCodBarras = new List<LeitorCodBarras>();
                    GlobalVariables.listLeitorCodBarras.Add(leitorCodBarras);
                    LogManager.Add(leitorCodBarras, LogTipo.INFORMACAO, $"Leitor de código de barras com ip {leitorCodBarras.Ip} e porta {leitorCodBarras.Porta} adicionado", DateTime.Now);
                    LeitorCodBarrasController leitorCodBarrasController = new LeitorCodBarrasController(leitorCodBarras);
                    // With no servidor_ip the controller connects to the reader itself. Otherwise
                    // a socket listener is started for the reader in the same task, and Conectar
                    // is not called. The controller is registered in both cases.
                    Task.Factory.StartNew(() => { if (string.IsNullOrEmpty(modulo.servidor_ip)) leitorCodBarrasController.Conectar(); else new AsynchronousSocketListenerLeitorCodBarras(leitorCodBarras).StartListening(false); });
                    if (GlobalVariables.listLeitorCodBarrasController == null) GlobalVariables.listLeitorCodBarrasController = new List<LeitorCodBarrasController>();
                    GlobalVariables.listLeitorCodBarrasController.Add(leitorCodBarrasController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CAMERA)
                {
                    // Intelbras cameras follow the same pattern: an existing entry at the same
                    // address is skipped, otherwise one is created and connected on a task.
                    if (GlobalVariables.IntelbrasCameraAtiva() && GlobalVariables.listIntelbrasCamera.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    IntelbrasCamera intelbrasCamera = new IntelbrasCamera(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                    if (!GlobalVariables.IntelbrasCameraAtiva()) GlobalVariables.listIntelbrasCamera = new List<IntelbrasCamera>();
                    GlobalVariables.listIntelbrasCamera.Add(intelbrasCamera);
                    LogManager.Add(intelbrasCamera, LogTipo.INFORMACAO, $"Câmera com ip {intelbrasCamera.Ip} e porta {intelbrasCamera.Porta} adicionada", DateTime.Now);
                    IntelbrasCameraController intelbrasCameraController = new IntelbrasCameraController(intelbrasCamera);
                    Task.Factory.StartNew(() => { intelbrasCameraController.Conectar(); });
                    if (GlobalVariables.listIntelbrasCameraController == null) GlobalVariables.listIntelbrasCameraController = new List<IntelbrasCameraController>();
                    GlobalVariables.listIntelbrasCameraController.Add(intelbrasCameraController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_BIOMETRIA)
                {
                    if (GlobalVariables.IntelbrasBiometriaAtiva() && GlobalVariables.listIntelbrasBiometria.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    // The model is always SS311 here; the row's modelo column is not read for this
                    // type.
                    IntelbrasBiometria intelbrasBiometria = new IntelbrasBiometria(modulo.ip, modulo.porta.ToString(), modulo.modulo, IntelbrasBiometriaModelo.SS311);
                    if (!GlobalVariables.IntelbrasBiometriaAtiva()) GlobalVariables.listIntelbrasBiometria = new List<IntelbrasBiometria>();
                    GlobalVariables.listIntelbrasBiometria.Add(intelbrasBiometria);
                    LogManager.Add(intelbrasBiometria, LogTipo.INFORMACAO, $"Biometria com ip {intelbrasBiometria.Ip} e porta {intelbrasBiometria.Porta} adicionada", DateTime.Now);
                    IntelbrasBiometriaController intelbrasBiometriaController = new IntelbrasBiometriaController(intelbrasBiometria);
                    Task.Factory.StartNew(() => { intelbrasBiometriaController.Conectar(); });
                    if (GlobalVariables.listIntelbrasBiometriaController == null) GlobalVariables.listIntelbrasBiometriaController = new List<IntelbrasBiometriaController>();
                    GlobalVariables.listIntelbrasBiometriaController.Add(intelbrasBiometriaController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CONTROLADORA)
                {
                    if (GlobalVariables.IntelbrasControladoraAtiva() && GlobalVariables.listIntelbrasControladora.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    var intelbrasControladora = new IntelbrasControladora(modulo.ip, modulo.porta.ToString(), modulo.modulo);
                    if (!GlobalVariables.IntelbrasControladoraAtiva()) GlobalVariables.listIntelbrasControladora = new List<IntelbrasControladora>();
                    GlobalVariables.listIntelbrasControladora.Add(intelbrasControladora);
                    LogManager.Add(intelbrasControladora, LogTipo.INFORMACAO, $"Controladora com ip {intelbrasControladora.Ip} e porta {intelbrasControladora.Porta} adicionada", DateTime.Now);
                    IntelbrasControladoraController intelbrasControladoraController = new IntelbrasControladoraController(intelbrasControladora);
                    // This controller is started through ConnectDevice rather than Conectar.
                    Task.Factory.StartNew(() => { intelbrasControladoraController.ConnectDevice(); });
                    if (GlobalVariables.listIntelbrasControladoraController == null) GlobalVariables.listIntelbrasControladoraController = new List<IntelbrasControladoraController>();
                    GlobalVariables.listIntelbrasControladoraController.Add(intelbrasControladoraController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.HIKVISION_FACIAL)
                {
                    if (GlobalVariables.HikvisionFacialAtivo() && GlobalVariables.listHikvisionFacial.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    // When the row has no modelo, 19 is passed in its place; validacao_online
                    // defaults to false.
                    HikvisionFacial hikvisionFacial = new HikvisionFacial(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.login, modulo.senha, modulo.servidor_ip, modulo.servidor_porta, modulo.modelo ?? 19);
                    if (!GlobalVariables.HikvisionFacialAtivo()) GlobalVariables.listHikvisionFacial = new List<HikvisionFacial>();
                    GlobalVariables.listHikvisionFacial.Add(hikvisionFacial);
                    LogManager.Add(hikvisionFacial, LogTipo.INFORMACAO, $"Facial com ip {hikvisionFacial.Ip} e porta {hikvisionFacial.Porta} adicionado", DateTime.Now);
                    HikvisionFacialController hikvisionFacialController = new HikvisionFacialController(hikvisionFacial);
                    // UserCheck and GetFDLibInformation run one after the other inside the same
                    // task, so the second starts only after the first returns.
                    Task.Factory.StartNew(() => { hikvisionFacialController.UserCheck(); hikvisionFacialController.GetFDLibInformation(); });
                    if (GlobalVariables.listHikvisionFacialController == null) GlobalVariables.listHikvisionFacialController = new List<HikvisionFacialController>();
                    GlobalVariables.listHikvisionFacialController.Add(hikvisionFacialController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_FACIAL)
                {
                    if (GlobalVariables.IntelbrasFacialAtivo() && GlobalVariables.listIntelbrasFacial.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    // validacao_online is passed as the nullable column itself, without a default.
                    // modelo.Value must be present, since it is cast to ModuloModeloIntelbras.
                    IntelbrasFacial intelbrasFacial = new IntelbrasFacial(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha, modulo.validacao_online, modulo.servidor_ip, modulo.servidor_porta, (ModuloModeloIntelbras)modulo.modelo.Value);
                    if (!GlobalVariables.IntelbrasFacialAtivo()) GlobalVariables.listIntelbrasFacial = new List<IntelbrasFacial>();
                    GlobalVariables.listIntelbrasFacial.Add(intelbrasFacial);
                    LogManager.Add(intelbrasFacial, LogTipo.INFORMACAO, $"Facial com ip {intelbrasFacial.Ip} e porta {intelbrasFacial.Porta} adicionado", DateTime.Now);
                    IntelbrasFacialController intelbrasFacialController = new IntelbrasFacialController(intelbrasFacial);
                    Task.Factory.StartNew(() => { intelbrasFacialController.Conectar(); });
                    if (GlobalVariables.listIntelbrasFacialController == null) GlobalVariables.listIntelbrasFacialController = new List<IntelbrasFacialController>();
                    GlobalVariables.listIntelbrasFacialController.Add(intelbrasFacialController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.MOTOROLA_CAMERA)
                {
                    if (GlobalVariables.MotorolaCameraAtiva() && GlobalVariables.listMotorolaCamera.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    MotorolaCamera motorolaCamera = new MotorolaCamera(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                    if (!GlobalVariables.MotorolaCameraAtiva()) GlobalVariables.listMotorolaCamera = new List<MotorolaCamera>();
                    GlobalVariables.listMotorolaCamera.Add(motorolaCamera);
                    LogManager.Add(motorolaCamera, LogTipo.INFORMACAO, $"Câmera com ip {motorolaCamera.Ip} e porta {motorolaCamera.Porta} adicionada", DateTime.Now);
                    MotorolaCameraController motorolaCameraController = new MotorolaCameraController(motorolaCamera);
                    // The task calls GetVehiclePlate with a fixed plate text instead of a connect
                    // method.
                    Task.Factory.StartNew(() => { motorolaCameraController.GetVehiclePlate("AAA1111"); });
                    if (GlobalVariables.listMotorolaCameraController == null) GlobalVariables.listMotorolaCameraController = new List<MotorolaCameraController>();
                    GlobalVariables.listMotorolaCameraController.Add(motorolaCameraController);
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_CONTROLADORA)
                {
                    // A Virdi row at an address already in listVirdiModulo is skipped, whichever
                    // of the two Virdi types it carries.
                    if (GlobalVariables.VirdiModuloAtivo() && GlobalVariables.listVirdiModulo.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()) continue;
                    // The row's modulo_tipo_id is passed on, so a Virdi entry keeps track of
                    // whether it came from VIRDI_BIOMETRIA or VIRDI_CONTROLADORA.
                    VirdiBiometria virdiBiometria = new VirdiBiometria(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.indice.GetValueOrDefault(), modulo.validacao_online.GetValueOrDefault(), (int)modulo.modulo_tipo_id);
                    if (!GlobalVariables.VirdiModuloAtivo()) GlobalVariables.listVirdiModulo = new List<VirdiModulo>();
                    GlobalVariables.listVirdiModulo.Add(virdiBiometria);
                    LogManager.Add(virdiBiometria, LogTipo.INFORMACAO, $"Módulo com ip {virdiBiometria.Ip} e porta {virdiBiometria.Porta} adicionado", DateTime.Now);
                    // One controller serves every Virdi device, and it is built only while the
                    // controller list is null. Example: two new Virdi rows in one call; the first
                    // creates and connects the controller, and the second only adds its model to
                    // listVirdiModulo.
                    if (GlobalVariables.listVirdiModuloController == null)
                    {
                        VirdiModuloController virdiBiometriaController = new VirdiModuloController();
                        Task.Factory.StartNew(() => { virdiBiometriaController.Connect(); });
                        if (GlobalVariables.listVirdiModuloController == null) GlobalVariables.listVirdiModuloController = new List<VirdiModuloController>();
                        GlobalVariables.listVirdiModuloController.Add(virdiBiometriaController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)EModuloTipo.FOR_ACESSO)
                {
                    // FOR_ACESSO is a single global instance, not a list. A row at the same ip and
                    // port as the current instance is skipped, and any other address replaces it.
                    // Several active rows of this type leave the last differing one in place.
                    if (GlobalVariables.ForAcessoAtivo() && GlobalVariables.forAcesso.Ip.Equals(modulo.ip) && GlobalVariables.forAcesso.Porta.Equals(modulo.porta.ToString())) continue;
                    // The previous ForAcesso and its controller are overwritten by plain
                    // assignment; no disconnect or Dispose call is made on them here.
                    GlobalVariables.forAcesso = new Model.Modulo.ForAcesso.ForAcesso(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                    LogManager.Add(GlobalVariables.forAcesso, LogTipo.INFORMACAO, $"Foracesso com servidor com ip {GlobalVariables.forAcesso.Ip} e porta {GlobalVariables.forAcesso.Porta} adicionado", DateTime.Now);
                    GlobalVariables.forAcessoController = new Controller.ForAcesso.ForAcessoController(GlobalVariables.forAcesso);
                    // The lambda reads GlobalVariables.forAcessoController when the task runs, not
                    // when it is queued. If a later call has replaced it by then, the newer
                    // controller is the one that connects.
                    Task.Factory.StartNew(() => { GlobalVariables.forAcessoController.Conectar(); });
                }
            }
        }
    }
}
