/*
 * Keeps the form alive in the system tray. Minimizing or a user close hides it from the taskbar
 * with a notification, and double-clicking the tray icon brings it back. Closes from Windows
 * shutdown, an exit call or Task Manager go through after closing the duplex service and asking
 * the background worker to stop.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.ServiceModel;
using System.Data.SQLite;

namespace MiveMex
{
    public partial class FormHome : Form
    {
        private void FormHome_Resize(object sender, EventArgs e)
        {
            // Only the taskbar button is hidden here, so the window stays minimized until the tray
            // double-click restores it.
            if (FormWindowState.Minimized == this.WindowState)
            {
                Util.showNotification(niIntegrador, "Integrador", "O integrador ficará rodando em segundo plano");
                this.ShowInTaskbar = false;
            }
        }

        private void niIntegrador_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
            this.Show();
        }

        private void btConfiguracoes_Click(object sender, EventArgs e)
        {
            Configuracoes frmConfiguracoes = new Configuracoes(this);
            frmConfiguracoes.ShowDialog();
        }

        private void FormHome_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown || e.CloseReason == CloseReason.ApplicationExitCall || e.CloseReason == CloseReason.TaskManagerClosing)
            {
                if (ControlIdDuplexService != null)
                {
                    ControlIdDuplexService.Close();
                }
                // CancelAsync only requests cancellation and does not wait for the worker to
                // finish.
                bgwIntegracao.CancelAsync();
                return;
            }

            // When fecharApp is set, a user close goes through instead of hiding.
            if (fecharApp) return;

            if (e.CloseReason == CloseReason.UserClosing)
            {
                Util.showNotification(niIntegrador, "Integrador", "O integrador ficará rodando em segundo plano");
                Hide();
                this.ShowInTaskbar = false;
                // Cancelling the close keeps the process and tray icon running.
                e.Cancel = true;
            }
        }
    }
}
