using Integrador.Connectivity.SignalR.Client;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using Util = Integrador.Utility.Util;

namespace Integrador.Controller
{
    /// <summary>
    /// Self-update and the record of this installation. A new version is staged in the folder that
    /// IntegradorAtualizador reads (%ProgramData%\IntegradorNovaVersao, with the subfolders
    /// "Integrador" and "Integrador Service"); the updater then copies it over the install folders
    /// with its switches --copiarApenasNovos and --copiarService, while this program is closed.
    /// </summary>
    public static class UpdateController
    {
        public const string PASTA_NOVA_VERSAO = "IntegradorNovaVersao";
        public static string PATH_NOVA_VERSAO = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PASTA_NOVA_VERSAO);
        public static string PATH_NOVA_VERSAO_INTEGRADOR = Path.Combine(PATH_NOVA_VERSAO, "Integrador");
        public static string PATH_NOVA_VERSAO_INTEGRADOR_SERVICE = Path.Combine(PATH_NOVA_VERSAO, "Integrador Service");
        public const string ATUALIZADOR_EXE = "IntegradorAtualizador.exe";
        public const string NOME_SERVICO = "Integrador";

        /// <summary>
        /// Client workstation: stages the version that the server machine shares in its own staging
        /// folder (\\Nome_Maquina_Servidor\IntegradorNovaVersao) and updates the program only, copying
        /// only the newer files.
        /// </summary>
        public static void ExecutarAtualizadorExe()
        {
            if (GlobalVariables.Nome_Maquina_Servidor != "." && !GlobalVariables.SERVIDOR)
            {
                CopiarPasta(new DirectoryInfo($"\\\\{GlobalVariables.Nome_Maquina_Servidor}\\{PASTA_NOVA_VERSAO}\\Integrador"), new DirectoryInfo(PATH_NOVA_VERSAO_INTEGRADOR));
            }

            ExecutarAtualizador(copiarApenasNovos: true, copiarService: false);
        }

        /// <summary>
        /// Server: updates the program and the Windows service from the staged version. The service
        /// is stopped first, so that its files can be replaced; the tray program starts it again.
        /// </summary>
        public static void ExecutarAtualizacaoServer()
        {
            bool copiarService = Directory.Exists(PATH_NOVA_VERSAO_INTEGRADOR_SERVICE);
            if (copiarService)
            {
                try
                {
                    using (var servico = new ServiceController(NOME_SERVICO))
                    {
                        if (servico.Status != ServiceControllerStatus.Stopped)
                        {
                            servico.Stop();
                            servico.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.ERROR, "Erro ao parar o serviço para atualização: " + ex.Message + " ----- " + ex.StackTrace);
                }
            }

            ExecutarAtualizador(copiarApenasNovos: false, copiarService: copiarService);
        }

        /// <summary>
        /// Starts the updater with its switches and closes this program, whose files it replaces.
        /// Nothing starts while the updater reports an update in progress, or when no version is staged.
        /// </summary>
        private static void ExecutarAtualizador(bool copiarApenasNovos, bool copiarService)
        {
            try
            {
                var atualizacao = File.Exists(GlobalVariables.ATUALIZACAO_PATH) ? Util.ReadFromJsonFile<Atualizacao>(GlobalVariables.ATUALIZACAO_PATH) : null;
                if (atualizacao?.AtualizacaoEmAndamento == true)
                {
                    LogManager.Add(null, LogTipo.INFORMATION, "Atualização já em andamento");
                    return;
                }

                if (!Directory.Exists(PATH_NOVA_VERSAO_INTEGRADOR) || !Directory.EnumerateFiles(PATH_NOVA_VERSAO_INTEGRADOR, "*", SearchOption.AllDirectories).Any())
                {
                    LogManager.Add(null, LogTipo.ERROR, "Nenhuma versão nova encontrada em " + PATH_NOVA_VERSAO_INTEGRADOR);
                    return;
                }

                // The updater runs from a copy in the temp folder, with the library it loads, so that
                // it does not hold open a file of the install folder it writes into.
                Directory.CreateDirectory(GlobalVariables.TEMP_PATH);
                foreach (var arquivo in new[] { ATUALIZADOR_EXE, "Newtonsoft.Json.dll" })
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo), Path.Combine(GlobalVariables.TEMP_PATH, arquivo), true);
                }
                var atualizador = Path.Combine(GlobalVariables.TEMP_PATH, ATUALIZADOR_EXE);

                LogManager.Add(null, LogTipo.INFORMATION, $"Iniciando atualização da versão {GlobalVariables.VERSAO}");
                Process.Start(new ProcessStartInfo(atualizador, $"--copiarApenasNovos={copiarApenasNovos.ToString().ToLower()} --copiarService={copiarService.ToString().ToLower()}")
                {
                    UseShellExecute = true,
                    WorkingDirectory = GlobalVariables.TEMP_PATH
                });

                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao executar o atualizador: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private static void CopiarPasta(DirectoryInfo origem, DirectoryInfo destino)
        {
            try
            {
                destino.Create();
                foreach (var arquivo in origem.GetFiles())
                {
                    arquivo.CopyTo(Path.Combine(destino.FullName, arquivo.Name), true);
                }
                foreach (var pasta in origem.GetDirectories())
                {
                    CopiarPasta(pasta, destino.CreateSubdirectory(pasta.Name));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, $"Erro ao copiar a nova versão de {origem.FullName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Client workstation: asks the server instance for its version. When the server runs
        /// another version, the update button of the main window is shown (hidden otherwise).
        /// </summary>
        public static bool VerificarVersaoClienteComServidor(bool exibirBotaoAtualizar)
        {
            string versaoServidor = HubClientController.ObterVersao();
            bool versaoDiferente = !string.IsNullOrWhiteSpace(versaoServidor) && versaoServidor != GlobalVariables.VERSAO;

            if (exibirBotaoAtualizar && GlobalVariables.MainWindow != null)
            {
                GlobalVariables.MainWindow.Dispatcher.Invoke(() =>
                {
                    GlobalVariables.MainWindow.gdAtualizar.Visibility = versaoDiferente ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    GlobalVariables.MainWindow.btnText.Text = versaoDiferente ? $"Atualizar para {versaoServidor}" : "Atualizar";
                });
            }

            return versaoDiferente;
        }

        /// <summary>
        /// Keeps the Client row of an installation (this one when client is null) up to date. The
        /// row is keyed by serial_number, which holds the installation's uuid from the Windows registry
        /// (SetUpController.LerChaveDeRegistroDaAplicacao); a changed row is marked unsynced, so that
        /// the sync posts it to the API.
        /// </summary>
        public static void SalvarRegistroDaAplicacao(Client client)
        {
            if (client == null)
            {
                var uuid = SetUpController.LerChaveDeRegistroDaAplicacao();
                if (string.IsNullOrWhiteSpace(uuid))
                    return;
                client = new Client(Environment.MachineName, uuid, Util.GetIPMachine(), GetTipoAdaptador(), GlobalVariables.VERSAO, DateTime.Now, GlobalVariables.SERVIDOR, GetAnyDesk(), null);
            }

            using (var db = new IntegradorDbContext())
            {
                var registro = db.Client.FirstOrDefault(x => x.serial_number == client.serial_number);
                if (registro == null)
                {
                    client.sincronizado = false;
                    db.Client.Add(client);
                }
                else if (registro.nome_da_maquina != client.nome_da_maquina || registro.versao != client.versao || registro.ip != client.ip
                    || registro.servidor != client.servidor || registro.tipo_adaptador != client.tipo_adaptador || registro.anydesk != client.anydesk)
                {
                    registro.nome_da_maquina = client.nome_da_maquina;
                    registro.versao = client.versao;
                    registro.ip = client.ip;
                    registro.servidor = client.servidor;
                    registro.tipo_adaptador = client.tipo_adaptador;
                    registro.anydesk = client.anydesk;
                    registro.dt_update = DateTime.Now;
                    registro.sincronizado = false;
                }
                db.SaveChanges();
            }
        }

        private static string GetTipoAdaptador()
        {
            var ip = Util.GetIPMachine();
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(x => x.GetIPProperties().UnicastAddresses.Any(a => a.Address.ToString() == ip))?.NetworkInterfaceType.ToString();
        }

        /// <summary>
        /// The remote-support id, read from the support program's configuration when it is installed.
        /// </summary>
        private static string GetAnyDesk()
        {
            var conf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AnyDesk", "system.conf");
            if (!File.Exists(conf))
                return null;
            return File.ReadAllLines(conf).Where(x => x.StartsWith("ad.anynet.id=")).Select(x => x.Substring("ad.anynet.id=".Length).Trim()).FirstOrDefault();
        }
    }
}
