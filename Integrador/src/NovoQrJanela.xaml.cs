/*
 * Hosts a QR registration control and passes it the local device id given at construction. The
 * close button only closes the window. Cancel closes it and then raises CancelarImpressao.
 */
using AForge.Video.DirectShow;
using Integrador.Controller.COMControllers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Integrador
{
	public partial class NovoQrJanela : Window
	{
        public int dispIdLocal { get; set; }

        public event CancelarImpressao CancelarImpressao;


        #region Inicialização 

        public NovoQrJanela(int dispIdLocal)
        {
            InitializeComponent();

            this.dispIdLocal = dispIdLocal;
            // The child control is set here, after InitializeComponent, because ucCadastroQr is
            // created only by that call.
            this.ucCadastroQr.dispIdLocal = dispIdLocal;


            this.CloseButton.Click += (s, e) => {
                this.Close();
            };           
        }
        #endregion
        #region Captura

        private void BtCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The event is raised after Close, and only if it has handlers. With no subscribers,
            // the window just closes.
            CancelarImpressao?.Invoke();
                }

        private void BtImprimir_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
