/*
 * Detail window for one queued visit, showing its name, destination, status and photo. Approve and
 * cancel appear only while the visit awaits approval and is not finished. Either action records
 * the new status through VisitanteController for the logged-in person, raises VisitaFilaAtualizada
 * so the list can reload, and closes the window. A separate button opens the visitor form in the
 * main window for that visitor.
 */
using Integrador.Controller;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Windows;
using System.Windows.Media;

namespace Integrador
{
    /// <summary>
    /// Interaction logic for VisitaFilaDetalhe.xaml
    /// </summary>
    public partial class VisitaFilaDetalhe : Window
    {
        /// <summary>
        /// Raised after a status change and before the window closes.
        /// </summary>
        public event VisitaFilaAtualizada VisitaFilaAtualizada;

        private VisitaFila visitaFila;

        public VisitaFilaDetalhe(VisitaFila visitaFila)
        {
            InitializeComponent();

            CloseButton.Click += (s, e) => this.Close();

            this.visitaFila = visitaFila;

            CarregarDados();
        }

        private void CarregarDados()
        {
            // With no visit, the fields stay empty, the approve and cancel buttons are hidden
            // and disabled, and the visitor button is disabled.
            if (visitaFila == null)
            {
                btVisitante.IsEnabled = false;
                btAprovar.Visibility = Visibility.Collapsed;
                btCancelar.Visibility = Visibility.Collapsed;
                btAprovar.IsEnabled = false;
                btCancelar.IsEnabled = false;
                return;
            }

            tbNome.Text = visitaFila.Nome;
            tbDestino.Text = visitaFila.Destino;
            tbStatus.Text = visitaFila.StatusNome;

            TratarBotoes();

            CarregarFoto();
        }

        private void TratarBotoes()
        {
            // Approve and cancel are offered only for visits awaiting approval that are not
            // finished; otherwise they are hidden and disabled.
            var visivel = visitaFila.Status == (int)LiberacaoStatus.AguardandoAprovacao && !visitaFila.Finalizada;

            btAprovar.Visibility = visivel ? Visibility.Visible : Visibility.Collapsed;
            btCancelar.Visibility = visivel ? Visibility.Visible : Visibility.Collapsed;

            btAprovar.IsEnabled = visivel;
            btCancelar.IsEnabled = visivel;
        }

        private void CarregarFoto()
        {
            // A missing photo leaves the image empty.
            if (string.IsNullOrEmpty(visitaFila.Foto))
                return;

            try
            {
                // The photo is a Base64 string; an undecodable value is caught below and only
                // logged.
                var image = ImageUtils.ByteArrayToImageSource(Convert.FromBase64String(visitaFila.Foto));

                if (image != null)
                    imFoto.ImageSource = image;
            }
            catch (Exception e)
            {
                LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, "Erro ao carregar a foto do visitante na fila do totem: " + e.Message + " ---- " + e.StackTrace, null);
            }
        }
        #region EVENTOS
        private void btAprovar_Click(object sender, RoutedEventArgs e)
        {
            // Status is set first, then listeners reload, then the window closes.
            VisitanteController.AlterarStatusVisitaFila(visitaFila.VisitanteDestinoIdLocal, LiberacaoStatus.Autorizado, GlobalVariables.PessoaLogada.pessoa.Value);
            VisitaFilaAtualizada?.Invoke();
            this.Close();
        }

        private void btCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only cancelling asks for confirmation; any answer other than Yes leaves the visit
            // unchanged.
            if (MessageBoxPersonalizada.Show(this, $"Deseja cancelar essa visita?", $"Atenção", "warning", "YesNo") != MessageBoxResult.Yes)
                return;

            VisitanteController.AlterarStatusVisitaFila(visitaFila.VisitanteDestinoIdLocal, LiberacaoStatus.Cancelado, GlobalVariables.PessoaLogada.pessoa.Value);
            VisitaFilaAtualizada?.Invoke();
            this.Close();
        }

        private void btVisitante_Click(object sender, RoutedEventArgs e)
        {
            // Opens the visitor form by the visitor's local id, keeping this window open.
            GlobalVariables.MainWindow.ShowNovoVisitanteWith(null, visitaFila.VisitanteIdLocal);
        }

        private void btFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
