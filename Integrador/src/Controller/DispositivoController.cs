/*
 * Pushes access devices to the hardware modules of the current condominium and keeps related
 * device records in the local database in step. The multithreaded writer loads the condominium's
 * active modules, gathers the devices to write for each module, and starts one background task per
 * module through a type-specific writer, then blocks until all tasks end. Two helpers edit single
 * records: one sets a device's resident links, and the other creates or updates the RFID card
 * record paired with a biometric device. Each public method opens its own IntegradorDbContext and
 * saves within it.
 */
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        public static int idVago = 0;
        /// <summary>
        /// Escreve dispositivos multithread
        /// </summary>
        public static void EscreverDispositivosMultithread(int? dispositivoIdLocal = null, bool sincronizar = false)
        {
            try
            {
                // Cut-off three minutes before now (3 * 60 seconds), handed unchanged to each
                // GetDispositivoEscrita call in this method.
                var dataMin = DateTime.Now.AddSeconds(-(3 * 60));
                using (var c = new IntegradorDbContext())
                {
                    // Only active modules of the current condominium whose type is ControlID,
                    // Hikvision facial, Intelbras XPE or Intelbras facial are loaded, each wrapped
                    // in a ModuloEscrita for the writers.
                    var modulos = c.Modulo
                        .Where(mod =>
                            mod.condominio_id == GlobalVariables.ID_CONDOMINIO &&
                            mod.ativo &&
                            (
                            mod.modulo_tipo_id == (int)ModuloTipo.CONTROLADORA_CONTROLID ||
                            mod.modulo_tipo_id == (int)ModuloTipo.HIKVISION_FACIAL ||
                            mod.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_XPE ||
                            mod.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_FACIAL
                            )
                        ).Select(mod => new ModuloEscrita { mod = mod }).ToList();

                    var tasks = new List<Task>();

                    //Busca os dispositivos antes
                    var dispositivosEscrita = new List<DispositivoEscrita>();
                    // With a specific device, the device list is fetched once for all module ids
                    // and split per module below; without one, each module fetches its own list
                    // inside the loop.
                    if (dispositivoIdLocal != null)
                    {
                        List<int> modIds = modulos.Where(x=>x!=null).Select(x=>x.mod.modulo).ToList();
                        dispositivosEscrita = GetDispositivoEscrita(dataMin, modIds, dispositivoIdLocal);
                    }

                    foreach (var mod in modulos)
                    {
                        try
                        {
                            // Declared inside the loop so each task's lambda captures this
                            // iteration's own list, not one shared by all modules.
                            var listDispositivoEscrita=new List< DispositivoController.DispositivoEscrita>();
                            // If a specific device was requested but the single fetch returned
                            // nothing, neither branch runs and every module gets an empty list.
                            if (dispositivosEscrita.Any())
                            {
                                listDispositivoEscrita = dispositivosEscrita.Where(x => x.dispMod.modulo_id == mod.mod.modulo).ToList();
                            }
                            else if (dispositivoIdLocal == null)
                            {
                               // Per-module fetch, used only on a full pass with no device id.
                               listDispositivoEscrita = GetDispositivoEscrita(dataMin, new List<int> { mod.mod.modulo }, dispositivoIdLocal);   
                            }                                                       
                            // The module type and the matching global feature flag must both agree
                            // before a writer task is queued for this module.
                            if (GlobalVariables.ModuloGuaritaAtivo()&& mod.mod.modulo_tipo_id == (int)ModuloTipo.GUARITA)
                            {
                                tasks.Add(Task.Run(() => EscreverDispositivosGuarita(listDispositivoEscrita, mod.mod.modulo, new List<DispositivoController.ModuloEscrita>() { mod }, sincronizar)));
                            }
                            if(GlobalVariables.BiometriaIpAtiva()&& mod.mod.modulo_tipo_id == (int)ModuloTipo.BIOMETRIA){
                                tasks.Add(Task.Run(() => EscreverDispositivosBiometriaNice(listDispositivoEscrita, mod.mod.modulo,sincronizar)));
                            }
                            if (GlobalVariables.ControlIdAtiva() && mod.mod.modulo_tipo_id == (int)ModuloTipo.CONTROLADORA_CONTROLID)
                            {
                                tasks.Add(Task.Run(() => EscreverDispositivosControlId(listDispositivoEscrita, mod.mod.modulo, sincronizar)));
                            }
                            if (GlobalVariables.HikvisionFacialAtivo() && mod.mod.modulo_tipo_id == (int)ModuloTipo.HIKVISION_FACIAL)
                            {
                                // Devices of the DISPOSITIVO_TIPO_LOCACAO type are removed before
                                // the list is handed to the Hikvision writer; the other writers
                                // get the list unfiltered.
                                listDispositivoEscrita = listDispositivoEscrita.Where(x => x.dispositivo.tipo_id != Constants.DISPOSITIVO_TIPO_LOCACAO).ToList();
                                tasks.Add(Task.Run(() => EscreverDispositivosHikvision(listDispositivoEscrita, mod.mod.modulo, sincronizar)));                                
                            }
                            if(GlobalVariables.XpeIntelbrasAtivo() && mod.mod.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_XPE)
                            {
                                tasks.Add(Task.Run(() => EscreverDispositivosXPE(listDispositivoEscrita, mod.mod.modulo, sincronizar)));
                            }
                            if (GlobalVariables.IntelbrasFacialAtivo() && mod.mod.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_FACIAL)
                            {
                                tasks.Add(Task.Run(() => EscreverDispositivosIntelbrasBioT(listDispositivoEscrita, mod.mod.modulo, sincronizar)));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while preparing one module is logged, with its inner
                            // exception if present, and the loop moves on, so the other modules
                            // still get their tasks.
                            LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                LogManager.Add(null, LogTipo.ERROR, "2-> " + ex.InnerException.Message + " ----- " + ex.InnerException.StackTrace);
                            }
                        }
                    }
                    // Blocks until every queued writer finishes, keeping the context open until
                    // then; an exception thrown inside a task surfaces here and goes to the outer
                    // catch.
                    Task.WaitAll(tasks.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Outer catch logs the message and stack trace only; the inner exception is not
                // logged here.
                LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace);

            }
        }

        /// <summary>
        /// Método para associar APENAS o ID local do morador ao dispositivo.
        /// </summary>
        /// <param name="dispositivoIdLocal">ID Local do dispositivo para ser asssociado</param>
        /// <param name="moradorIdLocal">ID Local do morador a ser associado ao dispositivo</param>
        public static void AssociarMoradorDispositivo(int dispositivoIdLocal, int moradorIdLocal, int? moradorId = null)
        {
            using (var c = new IntegradorDbContext())
            {
                // The device is looked up by its local id only, without a condominium filter.
                var dispositivo = c.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);

                dispositivo.morador_id_local = moradorIdLocal;
                // The optional moradorId is always written, so a call that omits it leaves
                // morador_id null on the device.
                dispositivo.morador_id = moradorId;
                c.SaveChanges();
            }
        }

        /// <summary>
        /// Busca o dispositivo biomentria para gerenciar a associação com o dispositivo cartão (1 para 1), fazendo as seguintes tarefas:
        /// Desassociando um dispositivo biometria de um morador virar tbm a biometria do morador associação2
        /// Associando um dispositivo biometria a um morador desassociado
        /// Desassociando um dispositivo biometria de um visitante virar tbm a biometria do visitante associação2
        /// Associando um dispositivo biometria a um visitante desassociado
        /// </summary>
        /// <param name="dispositivoBiometriaIdLocal">ID Local do dispositivo biometria.</param>
        public static void GerenciarAssociacaoBiometriaCartao(int dispositivoBiometriaIdLocal)
        {
            using (var c = new IntegradorDbContext())
            {
                // If no device has this local id, the method returns without changing anything.
                var dispositivoBiometria = c.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoBiometriaIdLocal);

                if (dispositivoBiometria != null)
                {
                    // The paired card is the RFID device in this condominium (filtered with
                    // ID_CONDOMINIO and COND_PAI) whose serial equals the biometric device's card
                    // number; otherwise a new record is built.
                    var dispCartao = c.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.tipo_id == Constants.DISPOSITIVO_TIPO_RFID && x.serial == dispositivoBiometria.cartao_numero);

                    if (dispCartao == null)
                    {
                        dispCartao = new Dispositivo();
                    }

                    // From here on the card record copies the biometric device's group,
                    // identifier, resident, visitor and unit links, so moving the biometric device
                    // to another owner moves the card with it.
                    dispCartao.tipo_id = 3;
                    dispCartao.serial = dispositivoBiometria.cartao_numero;
                    dispCartao.grupo_id = dispositivoBiometria.grupo_id;
                    dispCartao.identificador = dispositivoBiometria.identificador;
                    dispCartao.morador_id_local = dispositivoBiometria.morador_id_local;
                    dispCartao.morador_id = dispositivoBiometria.morador_id;
                    dispCartao.visitante_id = dispositivoBiometria.visitante_id;
                    dispCartao.visitante_id_local = dispositivoBiometria.visitante_id_local;
                    dispCartao.unidade_id = dispositivoBiometria.unidade_id;
                    // Each call resets the counter to "000", reactivates the card and clears
                    // sincronizado, marking the record as changed.
                    dispCartao.contador = "000";
                    dispCartao.ativo = true;
                    dispCartao.sincronizado = false;

                    // An id_local of zero means the entity was just created above and has no key
                    // yet; only then are the condominium and the insert and start dates set and
                    // the record added to the context.
                    if (dispCartao.id_local == 0)
                    {
                        dispCartao.condominio_id = dispositivoBiometria.condominio_id;
                        dispCartao.dt_insert = DateTime.Now;
                        dispCartao.dt_inicio = DateTime.Now;
                        c.Dispositivo.Add(dispCartao);
                    }
                    else
                    {
                        // An existing card keeps its condominium and start date and gets only a
                        // new update time.
                        dispCartao.dt_update = DateTime.Now;
                    }

                    c.SaveChanges();
                }
            }
        }
    }
}
