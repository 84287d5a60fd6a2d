/*
 * Window that reads command-line options into GlobalVariables, starts the update once loaded,
 * shows its progress, and ends the process at 100 percent. The options must be parsed before the
 * update starts, because the copy logic reads the flags.
 */
using IntegradorAtualizador.Controller;
using IntegradorAtualizador.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IntegradorAtualizador
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs before the Loaded handler, so the flags are set when the copy begins.
            TratarVariaveisGlobais();
            GlobalVariables.mainWindow = this;
            UpdateController.ProgressoAtualizado += AtualizarProgresso;
            Loaded += async (s, e) =>
            {
                // The update task is started without awaiting it, so the endless title animation
                // below starts alongside it.
                UpdateController.IniciarAtualizacaoAsync();
                await AtualizarTituloAsync();
            };
        }

        private void AtualizarProgresso(int progressoValue)
        {
            // Dispatcher.Invoke runs the UI update on the window's thread, whichever thread raised
            // the event.
            Dispatcher.Invoke(() =>
            {
                progresso.Value = progressoValue;
                tbPorcentage.Text = progressoValue.ToString() + "%";
                // At 100 it waits briefly, clears the in-progress flag again, and kills its own
                // process; the window is never closed normally.
                if (progresso.Value == 100)
                {
                    Thread.Sleep(100);
                    UpdateController.AtualizarJson(false);
                    Process.GetCurrentProcess().Kill();
                }
            });
        }

        private void TratarVariaveisGlobais()
        {
            var args = Environment.GetCommandLineArgs();
            var argumentos = ParseArguments(args);

            string copiarApenasNovos;
            if (argumentos.TryGetValue("--copiarApenasNovos", out copiarApenasNovos))
            {
                // Any value other than "true" (case-insensitive) sets the flag to false; when the
                // option is absent the default stays.
                GlobalVariables.COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES = copiarApenasNovos.ToLower() == "true";
            }

            string copiarService;
            if (argumentos.TryGetValue("--copiarService", out copiarService))
            {
                GlobalVariables.ATUALIZAR_SERVICE = copiarService.ToLower() == "true";
            }
        }

        private Dictionary<string, string> ParseArguments(string[] args)
        {
            var argumentos = new Dictionary<string, string>();
            // Skips the first entry, which is the executable path.
            foreach (var arg in args.Skip(1))
            {
                // A "/" option is kept under its key with the slash, so it will not match the "--"
                // names looked up above.
                if (arg.StartsWith("--") || arg.StartsWith("/"))
                {
                    var partes = arg.Split('=');
                    // Only "key=value" with exactly one "=" is kept; a later duplicate key
                    // overwrites an earlier one.
                    if (partes.Length == 2)
                    {
                        argumentos[partes[0]] = partes[1];
                    }
                }
            }
            return argumentos;
        }

        private async Task AtualizarTituloAsync()
        {
            // Cycles the title's trailing dots once per second for as long as the window exists.
            while (true)
            {
                tbTitulo.Text = "Instalando atualizações.";
                await Task.Delay(1000);
                tbTitulo.Text = "Instalando atualizações..";
                await Task.Delay(1000);
                tbTitulo.Text = "Instalando atualizações...";
                await Task.Delay(1000);
                tbTitulo.Text = "Instalando atualizações";
                await Task.Delay(1000);
            }
        }
    }
}
