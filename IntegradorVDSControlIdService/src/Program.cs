/*
 * Entry point of the integrator process. Main first starts a background loop that reads the first
 * Condominio row into GlobalVariables every 30 minutes, reloads the JSON settings, and ends the
 * process when the decrypted activation flag is not "1". It then chooses a run mode. An
 * interactive launch with -i or -u installs or uninstalls the Windows service through
 * SelfInstaller, an interactive launch with no argument hosts each WCF service on its own task as
 * a console app, and a non-interactive launch runs the IntegradorVDSControlIdService ServiceBase.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading.Tasks;
using Integrador;
using IntegradorVDSControlIdService.API;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.Support;
using MiveMex.Support.DataBase;
using System.Configuration.Install;
using System.Reflection;
using static MiveMex.Configuracoes;


namespace IntegradorVDSControlIdService
{
    class Program
    {
        /// <summary>
        /// Holds the background activation-check loop; it is started in Main before the run mode is
        /// chosen, so it runs whatever mode follows.
        /// </summary>
        private static Task taskCheckAtivo = null;
        /// <summary>
        /// Interval between activation checks, in minutes; it is converted to milliseconds below,
        /// so 30 gives 1000 * 60 * 30 = 1,800,000 ms.
        /// </summary>
        private static readonly int TEMPO_CHECK_ATIVO = 30; //- Minutos

        static void Main(string[] args)
        {
            // Set before anything else so that code reading GlobalVariables sees service mode even
            // before the first check has loaded data.
            GlobalVariables.IS_SERVICE = true;
            
            // The loop never ends on its own; it stops only when the process exits, including
            // through the Environment.Exit below.
            taskCheckAtivo = new Task(async () =>
            {
                while (true)
                {
                    try
                    {
                        using (var _context = new IntegradorDbContext())
                        {
                            // Only the first Condominio row is read, and only the listed columns
                            // are projected; with no rows the globals keep their previous values
                            // and the loop waits for the next check.
                            var dadosCondominio = _context.Condominio.Select(x => new
                            {
                                x.condominio,
                                x.cond_pai,
                                x.ativo,
                                x.pre_cadastra_visitante,
                                x.qr_code_cript,
                                x.fuso_horario
                            }).FirstOrDefault();

                            if (dadosCondominio != null)
                            {
                                GlobalVariables.IS_SERVICE = true;
                                GlobalVariables.ID_CONDOMINIO = dadosCondominio.condominio;
                                GlobalVariables.COND_PAI = dadosCondominio.cond_pai;
                                GlobalVariables.PRE_CADASTRA_VISITANTE = dadosCondominio.pre_cadastra_visitante;
                                GlobalVariables.QR_CODE_CRIPTOGRAFIA = dadosCondominio.qr_code_cript;

                                // LISTA_CONDOMINIO_ID holds the active related condominiums whose
                                // parent is this one. LISTA_CONDOMINIOS_VISIVEIS holds every
                                // active related condominium and is assigned to both the local and
                                // the MiveMex GlobalVariables.
                                GlobalVariables.LISTA_CONDOMINIO_ID = _context.CondominioRelacionado.Where(x => x.ativo && x.cond_pai == dadosCondominio.condominio).Select(x => x.condominio).ToList() ?? null;
                                MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = _context.CondominioRelacionado.Where(x => x.ativo).Select(x => x.condominio).ToList();
                                GlobalVariables.FUSO_HORARIO = dadosCondominio.fuso_horario;

                                try
                                {
                                    // Errors reading these JSON files are caught here, so a
                                    // missing or bad file only logs an error and does not skip the
                                    // activation check below.
                                    var parametros = Integrador.Utility.Util.ReadFromJsonFile<Config>(GlobalVariables.CONFIG_PATH);
                                    var connStr = Integrador.Utility.Util.ReadFromJsonFile<ConnectionStringJson>(GlobalVariables.CONNECTION_STRING_PATH);
                                    GlobalVariables.Som_Evento = parametros.Som_Evento;

                                    // SERVIDOR is true only when the connection string's Server is
                                    // exactly "localhost"; a null connection string object yields
                                    // false.
                                    if (connStr?.Server == "localhost")
                                    {
                                        GlobalVariables.SERVIDOR = true;
                                    }
                                    else
                                    {
                                        GlobalVariables.SERVIDOR = false;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERROR, "Erro ao carregar parametro de som de evento no serviço: " + ex.Message + " ---- " + ex.StackTrace);
                                }

                                // A null ativo skips the check and keeps the process running. Any
                                // non-null value that does not decrypt to "1" terminates the whole
                                // process with exit code 0, which takes every hosted service down
                                // with it.
                                if (dadosCondominio.ativo != null && Security.Decrypt(dadosCondominio.ativo, false) != "1")
                                {
                                    Environment.Exit(0);
                                }
                            }
                        }

                        // A successful pass waits the full interval; any exception escaping the
                        // pass, such as a database error, leads to a retry after 30 seconds
                        // instead.
                        await Task.Delay(1000 * 60 * TEMPO_CHECK_ATIVO);
                    }
                    catch (System.Exception)
                    {
                        await Task.Delay(1000 * 30);
                    }

                }
            });
            taskCheckAtivo.Start();


            // UserInteractive is false when the process is started by the Service Control Manager,
            // so only a console launch reaches the argument handling.
            if (Environment.UserInteractive)
            {
                if (args != null && args.Length > 0)
                {
                    // Argument matching is case-insensitive and reads only the first argument;
                    // after an install or uninstall, Main returns without hosting anything.
                    if (args[0].Equals("-i", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!SelfInstaller.InstallMe())
                        {
                            Console.WriteLine("Falha ao instalar o serviço.");
                        }
                    }
                    else if (args[0].Equals("-u", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!SelfInstaller.UninstallMe())
                        {
                            Console.WriteLine("Falha ao desinstalar o serviço.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Invalid argument!");
                    }
                }
                else
                {
                    RunAsAConsole();
                }
            }
            else
            {
                RunAsAService();
            }
        }

        /// <summary>
        /// Opens one ServiceHost per WCF service type, each on its own thread-pool task. Each host
        /// stays open until its task's Console.ReadLine returns, and the method blocks on
        /// Task.WaitAll for the listed tasks.
        /// </summary>
        private static void RunAsAConsole()
        {
            Task controlIdService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(ControlIdService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task forAcessoService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(ForAcessoService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task hikvisionService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(HikvisionService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            
            Task bravasService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(BravasService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task zKtecoService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(ZKtecoService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task intelbrasService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(IntelbrasService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task alphadigiService = Task.Run(() =>
            {
                using (var host = new ServiceHost(typeof(AlphadigiService)))
                {
                    host.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task totemService = Task.Run(() =>
            {
                using (var totemHost = new ServiceHost(typeof(TotemService)))
                {
                    // Only the totem host gets CorsServiceBehavior added to its description; this
                    // must happen before Open for the behavior to take effect.
                    totemHost.Description.Behaviors.Add(new CorsServiceBehavior());
                    totemHost.Open();
                    Console.WriteLine("O serviço está sendo executado.");
                    Console.WriteLine("Pressione qualquer tecla para encerrar.");
                    Console.ReadLine();
                }
            });

            Task.WaitAll(new Task[] { controlIdService, forAcessoService, hikvisionService, bravasService, intelbrasService, alphadigiService, totemService });
        }

        /// <summary>
        /// Hands control to the Service Control Manager; ServiceBase.Run blocks until the service
        /// stops.
        /// </summary>
        private static void RunAsAService()
        {
            var servicesToRun = new ServiceBase[] { new IntegradorVDSControlIdService() };

            ServiceBase.Run(servicesToRun);
        }
    }


    /// <summary>
    /// Installs or removes this executable as a Windows service through ManagedInstallerClass, and
    /// reports success as a bool instead of throwing.
    /// </summary>
    public class SelfInstaller
    {
        /// <summary>
        /// Path of the running assembly, passed to the installer so that it registers this same
        /// executable.
        /// </summary>
        private static readonly string _exePath = Assembly.GetExecutingAssembly().Location;

        public static bool InstallMe()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new[] { _exePath });
            }
            catch
            {
                // Any installer exception is swallowed and reported only as false; Main then
                // prints a failure message.
                return false;
            }

            return true;
        }

        public static bool UninstallMe()
        {
            try
            {
                // The /u switch makes InstallHelper run the uninstall path for the same assembly.
                ManagedInstallerClass.InstallHelper(new[] { "/u", _exePath });
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
