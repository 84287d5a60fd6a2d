/*
 * Lists the active exit receptors that pre-register visitors as toggle buttons and waits for a
 * facial-search event on the selected one. Checking a button unchecks the others, stores its
 * receptor in the static idRecSaiSelecionado, shows a waiting animation and starts a 30-second
 * timeout. If that button is still selected when the timeout ends, it is unchecked and an error is
 * shown. TratarEvento takes an event's visitor id and receptor, looks the visitor up only when the
 * receptor matches the selection, and raises RetornoPesquisaFacial with the id or null. Unchecking
 * cancels the timeout and clears the selection.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMexLibrary;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para PesquisaFacialControle.xaml
    /// </summary>
    public partial class PesquisaFacialControle : UserControl
    {
        /// <summary>
        /// Shared across button clicks, so each new check cancels the previous wait and only the
        /// latest timeout can fire.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Static, so every instance of the control shares this selection; null means no receptor
        /// is selected.
        /// </summary>
        private static int? idRecSaiSelecionado;
        /// <summary>
        /// Static and cleared at the start of each event, so an event that does not match
        /// reports null.
        /// </summary>
        private static int? VisitanteIdLocal;
        public event RetornoPesquisaFacial RetornoPesquisaFacial;

        public PesquisaFacialControle()
        {
            InitializeComponent();

            CarregarModulos();
        }

        public void CarregarModulos()
        {
            using (var db = new IntegradorDbContext())
            {
                // Only receptors that are active and have pre_cadastra_visitante set become rows,
                // and every row gets the same "face" icon.
                var ListaModulos = db.ReceptorSaida.Where(x => x.ativo && x.pre_cadastra_visitante).Select(x => new ModuloPesquisaRow
                {
                    receptor_saida = x.receptor_saida,
                    nome = x.nome,
                    botaoIcone = "face"
                })
                    .ToList();

                lvModulos.ItemsSource = ListaModulos;

                // With no rows, the empty-state panel replaces the waiting icon and the message.
                if (ListaModulos.Count() == 0)
                {
                    spEmptyState.Visibility = Visibility.Visible;
                    spIconeEAguarde.Visibility = Visibility.Collapsed;
                    tbMensagem.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void TratarEvento(int? visitanteIdLocal, int? receptorSaida)
        {
            VisitanteIdLocal = null;

            using (var db = new IntegradorDbContext())
            {
                // An event from any receptor other than the selected one leaves the id null, but
                // the handler is still raised.
                if (idRecSaiSelecionado == receptorSaida)
                {
                    // The flag is read again from the database at event time, so a receptor whose
                    // flag was turned off after loading reports null.
                    if (db.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaida).pre_cadastra_visitante)
                    {
                        // A visitanteIdLocal with no local Visitante gives null here, and null is
                        // then reported.
                        var visitante = db.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);

                        VisitanteIdLocal = visitante?.id_local;
                    }
                }
            }

            // Raised on every call, whether or not the event matched.
            RetornarId();
        }

        public void RetornarId()
        {
            RetornoPesquisaFacial?.Invoke(VisitanteIdLocal);
        }

        private async void btModulo_Checked(object sender, RoutedEventArgs e)
        {
            var checkedButton = sender as ToggleButton;

            if (checkedButton == null)
                return;

            DesmarcarOutrosBotoes(checkedButton);

            ModuloPesquisaRow correspondenciaRow = checkedButton.DataContext as ModuloPesquisaRow;

            // The selection is recorded before the wait starts, so events that arrive during the
            // wait can match.
            GerenciarChecked(true, correspondenciaRow.receptor_saida);

            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Throws TaskCanceledException if the button is unchecked or another one is
                // checked within 30 seconds; the empty catch below ends the handler quietly.
                await Task.Delay(TimeSpan.FromSeconds(30), _cancellationTokenSource.Token);

                if (checkedButton.IsChecked == true)
                {
                    // The timeout acts only if the selection still points to this button's
                    // receptor.
                    if (idRecSaiSelecionado == correspondenciaRow?.receptor_saida)
                    {
                        checkedButton.IsChecked = false;
                        MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Nenhum evento para a saída selecionada foi encontrado, verifique se selecionou a saída correta ou tente novamente", "Erro", "error", "OK", null);
                    }
                }
            }
            catch (TaskCanceledException)
            {

            }
        }

        private void btModulo_Unchecked(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource?.Cancel();
            // Clearing the selection makes later events report null.
            GerenciarChecked(false);
        }

        /// <summary>
        /// Both branches show the icon panel and hide the empty state; recSai is only used when
        /// marcado is true.
        /// </summary>
        private void GerenciarChecked(bool marcado, int? recSai = null)
        {
            spIconeEAguarde.Visibility = Visibility.Visible;
            spEmptyState.Visibility = Visibility.Collapsed;

            if (marcado)
            {
                idRecSaiSelecionado = recSai;
                tbIcone.Visibility = Visibility.Collapsed;
                gifAguarde.Visibility = Visibility.Visible;
            }
            else
            {
                idRecSaiSelecionado = null;
                tbIcone.Visibility = Visibility.Visible;
                gifAguarde.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes the toggle buttons behave as a single choice; items whose container has not been
        /// generated yet are skipped.
        /// </summary>
        private void DesmarcarOutrosBotoes(ToggleButton checkedButton)
        {
            foreach (var item in lvModulos.Items)
            {
                var lvItem = lvModulos.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (lvItem != null)
                {
                    ToggleButton button = FindVisualChild<ToggleButton>(lvItem);
                    if (button != null && button != checkedButton)
                    {
                        button.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type childItem, testing each
        /// child before its subtree, or null if there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Row bound to each list item; btModulo_Checked reads it back from the button's
        /// DataContext to find the receptor.
        /// </summary>
        public class ModuloPesquisaRow
        {
            public int receptor_saida { get; set; }
            public string nome { get; set; }

            public string botaoIcone { get; set; }
        }
    }
}
