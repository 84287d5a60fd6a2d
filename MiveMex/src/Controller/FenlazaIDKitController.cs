/*
 * Keeps an in-memory fingerprint matcher from the Fenlaza IDKit library in step with biometric
 * device records in the database, and identifies a raw fingerprint image against it. The static
 * constructor does one full load, and CarregarUltimasBiometrias then applies only records
 * inserted, updated or ended since the ultimaSincronizacaoDB watermark. ValidarBiometria runs that
 * sync before every search. Each record is registered in the matcher under its id_local, and
 * listDispositivo maps a match id back to its Dispositivo under objectLock. GetTemplate,
 * GetTemplateQuality and MatchTemplates are standalone helpers that use neither the shared
 * connection nor the list.
 */
using Fenlaza.IDKit;
using Fenlaza.IDKit.Enums;
using Fenlaza.IDKit.Structures;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using StructGenerated = Fenlaza.IDKit.Structures;

namespace MiveMex.Controller
{
    public static class FenlazaIDKitController
    {
        /// <summary>
        /// Records whose templates were loaded, looked up by id_local after a match so the caller
        /// gets the whole Dispositivo rather than a bare id.
        /// </summary>
        private static List<Dispositivo> listDispositivo = null;
        /// <summary>
        /// Shared matcher database opened in memory by the static constructor; users in it are
        /// keyed by the device's id_local.
        /// </summary>
        private static Connection connection;
        /// <summary>
        /// Sync watermark: each sync selects records with dt_insert or dt_update later than this
        /// value. If the constructor fails before assigning it, it stays DateTime.MinValue, so the
        /// next sync picks up every record with a later insert or update date.
        /// </summary>
        private static DateTime ultimaSincronizacaoDB;

        /// <summary>
        /// Guards every read and change of listDispositivo made after the static constructor.
        /// </summary>
        private static object objectLock = new object();

        /// <summary>
        /// Runs once, before the first use of any member, and does the full load. Any failure is
        /// logged rather than thrown, so later calls run against whatever state was reached.
        /// </summary>
        static FenlazaIDKitController()
        {
            try
            {
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Iniciando Fenlaza Controller");
                IDKit.InitModule();
                connection = new Connection();
                connection.Connect("Type=Memory");
                User user = IDKit.InitUser();
                // Taken before the query runs, so a record changed while the load is in progress
                // has a later dt_update and is picked up again by the next incremental sync.
                var dtUpdateLista = DateTime.Now;
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    listDispositivo = new List<Dispositivo>();
                    // Loads only active biometric records of the CONTROL_ID manufacturer that have
                    // at least one template and no end date or a future one.
                    foreach (var disp in db.Dispositivo.Where(x => x.ativo && x.tipo_id == (int)Enumeration.TipoDispositivo.BIOMETRIA && (x.fingerprint1 != null || x.fingerprint2 != null) && x.grupo.equipamento_fabricante == (int)Enumeration.EquipamentoFabricante.CONTROL_ID && (x.dt_fim > dtUpdateLista || x.dt_fim == null)).ToList())
                    {
                        try
                        {
                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Processso Cadast/Carreg Fenlaza - Carregamento biometria " + disp.id_local + " Fenlaza Controller");
                            // One User object is reused for every record, so it is cleared first
                            // to keep the previous record's templates out of this registration.
                            IDKit.ClearUser(user);
                            // The record is added before its templates are imported, so a record
                            // whose import throws stays in the list but is not registered in the
                            // matcher.
                            listDispositivo.Add(disp);
                            if (disp.fingerprint1 != null)
                            {
                                IDKit.ImportUserTemplate(user, TemplateFormat.INTERNAL, disp.fingerprint1);
                            }
                            if (disp.fingerprint2 != null)
                            {
                                IDKit.ImportUserTemplate(user, TemplateFormat.INTERNAL, disp.fingerprint2);
                            }
                            connection.RegisterUserAs(user, disp.id_local);
                        }
                        catch (Exception ex)
                        {
                            // A bad record is logged and skipped, so one broken template does not
                            // stop the rest of the load.
                            LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace); continue;
                        }
                    }
                }
                IDKit.FreeUser(user);
                ultimaSincronizacaoDB = dtUpdateLista;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Fenlaza Contrutor - " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void CarregarUltimasBiometrias()
        {
            try
            {
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Carregando últimas biometrias Fenlaza Controller");
                // Becomes the new watermark, and is also the cut-off for deciding whether an end
                // date has already passed.
                var dtUpdateLista = DateTime.Now;
                User user = IDKit.InitUser();
                try
                {
                    using (IntegradorDbContext db = new IntegradorDbContext())
                    {
                        // There is no ativo filter here, so a record that was deactivated since
                        // the last sync is selected too and removed from the matcher in the else
                        // branch.
                        foreach (var disp in db.Dispositivo.Where(x => x.tipo_id == (int)Enumeration.TipoDispositivo.BIOMETRIA && (x.fingerprint1 != null || x.fingerprint2 != null) && x.grupo.equipamento_fabricante == (int)Enumeration.EquipamentoFabricante.CONTROL_ID && (x.dt_insert > ultimaSincronizacaoDB || x.dt_update > ultimaSincronizacaoDB) && (x.dt_fim > dtUpdateLista || x.dt_fim == null)).ToList())
                        {
                            try
                            {
                                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Processso Cadast/Carreg Fenlaza - Carregamento biometria " + disp.id_local + " Fenlaza Controller");
                                if (disp.ativo)
                                {
                                    IDKit.ClearUser(user);
                                    lock (objectLock)
                                    {
                                        // Replaces any earlier copy with the same id_local, so the
                                        // list holds the latest version of the record. Example: if
                                        // id 7 is updated, the old entry is removed and the new
                                        // one appended.
                                        if (listDispositivo?.Any(x => x.id_local == disp?.id_local) == true)
                                        {
                                            listDispositivo.Remove(listDispositivo.FirstOrDefault(x => x.id_local == disp.id_local));
                                        }
                                        listDispositivo?.Add(disp);
                                    }
                                    if (disp.fingerprint1 != null)
                                    {
                                        IDKit.ImportUserTemplate(user, TemplateFormat.INTERNAL, disp.fingerprint1);
                                    }
                                    if (disp.fingerprint2 != null)
                                    {
                                        IDKit.ImportUserTemplate(user, TemplateFormat.INTERNAL, disp.fingerprint2);
                                    }
                                    // Register adds a new id and UpdateUser replaces the templates
                                    // of an existing one, so re-enrolling a device does not need a
                                    // separate delete.
                                    if (!connection.UserExists(disp.id_local))
                                    {
                                        connection.RegisterUserAs(user, disp.id_local);
                                    }
                                    else
                                    {
                                        connection.UpdateUser(user, disp.id_local);
                                    }
                                }
                                else
                                {
                                    connection.RemoveUser(disp.id_local);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao tratar dispositivo da Fenlaza: " + ex.Message + " ----- " + ex.StackTrace); continue;
                            }
                        }
                        // Catches records whose end date has passed since the last sync or since
                        // their last change, which the first query excludes.
                        foreach (var disp in db.Dispositivo.Where(x => x.tipo_id == (int)Enumeration.TipoDispositivo.BIOMETRIA && (x.fingerprint1 != null || x.fingerprint2 != null) && x.grupo.equipamento_fabricante == (int)Enumeration.EquipamentoFabricante.CONTROL_ID && (x.dt_insert > ultimaSincronizacaoDB || x.dt_update > ultimaSincronizacaoDB || x.dt_fim >= ultimaSincronizacaoDB) && (x.dt_fim != null && x.dt_fim < dtUpdateLista)).ToList())
                        {
                            try
                            {
                                connection.RemoveUser(disp.id_local);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao remover dispositivo da Fenlaza: " + ex.Message + " ----- " + ex.StackTrace); continue;
                            }
                        }
                    }
                    // Advanced only when both queries finish without an exception, so a failed
                    // sync leaves the watermark as it was and the next call retries the same
                    // window. Failures of single records are logged per record and do not hold it
                    // back.
                    ultimaSincronizacaoDB = dtUpdateLista;
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao carregar biometrias Fenlaza: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
                finally
                {
                    // Frees the reused User whether or not the sync succeeded.
                    IDKit.FreeUser(user);
                }
                // Reports the number of users now in the matcher, read from the connection itself
                // rather than from listDispositivo.
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, string.Format("Fenlaza - Biometrias carregadas {0}", connection.GetUserCount()), DateTime.Now);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Fenlaza CarregarUltimasBiometrias - " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Brings the matcher up to date, builds a User from the raw image and searches the shared
        /// connection. Returns the Dispositivo of the best match whose id is greater than zero and
        /// is in listDispositivo, otherwise null. Exceptions are logged and also give null.
        /// </summary>
        public static Dispositivo ValidarBiometria(byte[] image, int width, int height)
        {
            try
            {
                // Each validation first runs a database sync, so a template enrolled moments
                // earlier can already match.
                CarregarUltimasBiometrias();
                User User = IDKit.InitUser();
                try
                {
                    IDKit.AddFingerprintRAW(User, Fenlaza.Sdk.Commons.Enums.FingerPosition.UNKNOWN, image, width, height);
                    SearchResult findResult = connection.FindUser(User);
                    int userId = findResult.Best.Id;
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Resultado busca usuario id: " + userId);
                    // An id of zero or below is treated as no match and falls through to the null
                    // return.
                    if (userId > 0)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Validação Fenlaza - Usuario " + userId + " validado com score " + findResult.Best.Score);
                        lock (objectLock)
                        {
                            // Returning from inside the lock still runs the finally below, so the
                            // temporary User is freed after the lookup.
                            return listDispositivo.FirstOrDefault(x => x.id_local == userId);
                        }
                    }
                }
                finally
                {
                    IDKit.FreeUser(User);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Fenlaza ValidarBiometria - " + ex.Message + " ----- " + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Captures the raw image into a temporary User and exports it in INTERNAL format, the same
        /// format the sync imports from fingerprint1 and fingerprint2. Unlike ValidarBiometria, it
        /// lets exceptions reach the caller.
        /// </summary>
        public static byte[] GetTemplate(byte[] image, int width, int height)
        {
            IDKit.InitModule();
            User User = IDKit.InitUser();
            try
            {
                IDKit.AddFingerprintRAW(User, Fenlaza.Sdk.Commons.Enums.FingerPosition.UNKNOWN, image, width, height);

                return IDKit.ExportUserTemplate(User, Fenlaza.IDKit.Enums.TemplateFormat.INTERNAL);
            }
            finally
            {
                IDKit.FreeUser(User);
            }
        }

        /// <summary>
        /// Imports the template into a temporary User and returns the quality of the fingerprint at
        /// index 0, which is the first one in the template.
        /// </summary>
        public static int GetTemplateQuality(byte[] template)
        {
            IDKit.InitModule();
            User User = IDKit.InitUser();
            try
            {
                IDKit.ImportUserTemplate(User, Fenlaza.IDKit.Enums.TemplateFormat.INTERNAL, template);
                return IDKit.GetFingerprintQuality(User, 0);
            }
            finally
            {
                IDKit.FreeUser(User);
            }
        }

        /// <summary>
        /// Compares the first fingerprint of each template and returns the score. It uses a fresh
        /// Connection of its own, separate from the shared in-memory one, and disposes it in the
        /// finally.
        /// </summary>
        public static int MatchTemplates(byte[] template1, byte[] template2)
        {
            IDKit.InitModule();
            Connection conn = new Connection();

            User User = IDKit.InitUser();
            User User2 = IDKit.InitUser();
            try
            {
                IDKit.ImportUserTemplate(User, Fenlaza.IDKit.Enums.TemplateFormat.INTERNAL, template1);

                IDKit.ImportUserTemplate(User2, Fenlaza.IDKit.Enums.TemplateFormat.INTERNAL, template2);

                return conn.MatchFingerprints(User, 0, User2, 0).Score;
            }
            finally
            {
                IDKit.FreeUser(User);
                IDKit.FreeUser(User2);
                conn.Dispose();
            }
        }
    }
}
