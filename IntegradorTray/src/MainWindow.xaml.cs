/*
 * Runs as a hidden tray app that keeps the Integrador desktop program and its Windows service
 * running. The constructor hides the window and exits if another instance already holds the named
 * mutex. Otherwise it registers the app to start at logon and runs Run on a background task. Run
 * reads the check interval from a JSON file, creating it with the default if absent. It then loops
 * forever, restarting whatever is missing and sleeping between checks. Menu handlers open the
 * program or shut the app down.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace IntegradorTray
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Milliseconds (30000 = 30 s); used both as the starting interval and as the value written
        /// into a newly created config.
        /// </summary>
        private const double INTERVALO_DEFAULT = 30000;
        private static string INTEGRADOR = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Integrador\Integrador.exe";
        public static string DATA_PATH = @"" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Integrador Linear";
        public static string CONFIG_PATH = DATA_PATH + @"\Config\config_keep_alive.json";
        /// <summary>
        /// Serialized by Newtonsoft.Json; the parameterless constructor lets deserialization create
        /// it, and the property name is the JSON key.
        /// </summary>
        public class Config
        {
            public Config()
            {
            }

            public Config(double intervalo_execucao,bool servico)
            {
                this.Intervalo_execucao = intervalo_execucao;
            }

            public double Intervalo_execucao { get; set; }
        }
        // Held for the life of the process, so that a second launch finds it taken.
        private static Mutex instancia;

        public MainWindow()
        {
            InitializeComponent();

            //Esconde ao Abrir
            Hide();

            // At logon both the Run value and the Startup shortcut launch the app. Only the first
            // instance monitors; a later one exits.
            instancia = new Mutex(true, "IntegradorTray", out bool primeiraInstancia);
            if (!primeiraInstancia)
            {
                Application.Current.Shutdown();
                return;
            }
            InstallMeOnStartUp();

            // Run never returns, so it goes to a thread-pool task to let the constructor finish
            // and the window's dispatcher keep handling menu clicks.
            Task.Factory.StartNew(() =>
            {
                Run(null);
            });
        }

        private void MiAbrir_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(INTEGRADOR);

        }

        private void MiSair_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();

        }

        private void InstallMeOnStartUp()
        {
            try
            {
                // The Run value is named after the assembly and rewritten on every first-instance
                // launch; any failure here jumps to the empty catch, so the shortcut below is then
                // not created either.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                var curAssembly = Assembly.GetExecutingAssembly();
                rk.SetValue(curAssembly.GetName().Name, curAssembly.Location);

                //create shortcut to run when system startup
                string shortcutLocation = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\" + "IntegradorTray.lnk";

                IWshRuntimeLibrary.WshShell wshShell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(shortcutLocation);

                shortcut.Description = "Atalho para inicialização do Integrador Linear.";
                shortcut.WorkingDirectory = Path.GetDirectoryName(curAssembly.Location);
                shortcut.TargetPath = curAssembly.Location;
                shortcut.Save();
            }
            catch
            {
                //não faz nada
            }
        }

        /// <summary>
        /// Set once from the config when Run starts; the file is not reread inside the loop, so a
        /// changed interval takes effect only after a restart.
        /// </summary>
        private static double intervalo = INTERVALO_DEFAULT;
        public void Run(string[] args)
        {
            var config = ReadFromJsonFile<Config>(CONFIG_PATH);
            // A missing file yields default(T), which is null for this class, so the defaults are
            // persisted for the next run.
            if (config == null)
            {
                config = new Config(INTERVALO_DEFAULT, false);
                WriteToJsonFile(CONFIG_PATH, config);
            }

            //seta o tempo do intervalo
            intervalo = config.Intervalo_execucao;

            while (true)
            {
                //verificando se o Integrador esta em execução se não executar
                try
                {
                    // Matched by process name without the .exe extension; an empty result means no
                    // copy is running, so a new one is launched.
                    if (Process.GetProcessesByName("Integrador").Length == 0)
                    {
                        //iniciando servico para keepAlive
                        Process process = new Process();
                        process.StartInfo.FileName = INTEGRADOR;
                        process.Start();
                    }
                }
                catch (Exception)
                {
                }

                //verificando se o Servico do Integrador esta em execução se não executar
                try
                {
                    // The service is touched only when its process is absent and its executable is
                    // installed; only the Stopped state triggers Start, which is not waited on.
                    if (Process.GetProcessesByName("IntegradorVDSControlIdService").Length == 0 &&
                        File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Integrador Service\IntegradorVDSControlIdService.exe"))
                    {
                        var integratorServiceController = new ServiceController("Integrador Service");
                        if (integratorServiceController.Status == ServiceControllerStatus.Stopped)
                        {
                            integratorServiceController.Start();
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The cast drops any fraction, e.g. 1500.7 becomes 1500 ms; exceptions in either
                // check are swallowed, so the loop always reaches this sleep.
                Thread.Sleep((int)intervalo);
            }
        }

        public T ReadFromJsonFile<T>(string filePath) where T : new()
        {
            TextReader reader = null;
            try
            {
                if (!File.Exists(filePath))
                {
                    return default(T);
                }

                reader = new StreamReader(filePath);
                var fileContents = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<T>(fileContents);
            }
            finally
            {
                reader?.Close();
            }
        }

        public void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            TextWriter writer = null;
            try
            {
                // Cuts the path at its last backslash to get the folder, e.g. CONFIG_PATH gives
                // "...\Integrador Linear\Config", created if missing; a path without a backslash
                // makes Remove(-1) throw.
                var di = new DirectoryInfo(filePath.Remove(filePath.LastIndexOf(@"\")));
                if (!di.Exists)
                {
                    di.Create();
                }

                var contentsToWriteToFile = JsonConvert.SerializeObject(objectToWrite);
                // With append false the file is overwritten, so it holds only this one JSON
                // object.
                writer = new StreamWriter(filePath, append);
                writer.Write(contentsToWriteToFile);
            }
            finally
            {
                writer?.Close();
            }
        }
    }
}
