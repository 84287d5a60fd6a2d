using System.ServiceModel;
using System.Windows.Forms;

namespace MiveMex
{
    /// <summary>
    /// Reloads the data of the open screen; FormHome calls it through Invoke after a sync.
    /// </summary>
    public delegate void CarregarDadosCallback();

    public partial class FormHome : Form
    {
        /// <summary>
        /// The screen open over the home window; device events and sync reloads are handed to it.
        /// </summary>
        private Form formAtual;

        private bool fecharApp;

        private ServiceHost ControlIdDuplexService;

        /// <summary>
        /// Restarts the application, so that saved settings are read again on start.
        /// </summary>
        public void Restart()
        {
            Application.Restart();
        }
    }
}
