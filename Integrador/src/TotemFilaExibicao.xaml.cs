/*
 * Shows a paged, filterable list of queued visits and opens a detail window for any row. Filter
 * changes from the name box, status combo, date pickers and the destination search control all
 * lead to CarregarVisitaFila, which reads the filters on the UI thread, runs the query on a
 * background task and applies only the newest result. The isLoading flag suppresses those
 * event-driven reloads while defaults are being set, so that each setup ends with one explicit
 * reload. Closing or updating a detail window feeds back into the list through
 * VisitaFilaAtualizada and DefinirFoco.
 */
using Integrador.Controller;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Integrador
{
    /// <summary>
    /// Interaction logic for TotemFilaExibicao.xaml
    /// </summary>
    public partial class TotemFilaExibicao : UserControl
    {
        /// <summary>
        /// Rows of the page currently shown, replaced whenever a load's result is applied.
        /// </summary>
        private List<VisitaFila> listVisitaFila;

        /// <summary>
        /// Debounce for the name box: with AutoReset off it fires once, 300 ms after the last
        /// restart.
        /// </summary>
        private System.Timers.Timer timerBusca = new System.Timers.Timer
        {
            Interval = 300
        };

        /// <summary>
        /// Zero-based page index. It is written on the UI thread and read both there and inside
        /// the load task.
        /// </summary>
        private int paginaAtual;
        /// <summary>
        /// Generation counter for loads; each call takes the next number, and a result is applied
        /// only if no later call has started.
        /// </summary>
        private int cargaAtual;
        /// <summary>
        /// Total row count reported by the last applied query, used for the page label and by
        /// PaginacaoAvancar.
        /// </summary>
        private int totalRegistros;
        private const int PAGINA_TAMANHO = 30;

        /// <summary>
        /// Destination filters, set only from the search control's selection or cleared by
        /// LimparCamposVisitaFila.
        /// </summary>
        private int? blocoSelecionado;
        private int? unidadeSelecionado;

        private int? areaSelecionado;
        private int? condominioSelecionado;

        /// <summary>
        /// True while defaults are being set, so change handlers skip their own reloads.
        /// </summary>
        private bool isLoading;

        #region INICIALIZAÇÃO
        public TotemFilaExibicao()
        {
            // InitializeComponent and Carregar can raise selection-changed events; this keeps them
            // from starting loads before the explicit one below.
            isLoading = true;

            InitializeComponent();
            timerBusca.AutoReset = false;
            timerBusca.Elapsed += OnTimedEvent;

            this.limparBusca += tbPesquisaDestino.LimparBuscaEventoInvocado;

            Carregar();

            isLoading = false;

            // The single initial load, run with the default filters once isLoading is off.
            CarregarVisitaFila(true);

            DefinirFoco();
        }

        public void Carregar()
        {
            // Fills the status combo; isLoading keeps the resulting selection change from
            // reloading.
            Utility.Combo.CarregarLiberacaoStatus(ref cbStatus, true);

            DefinirDatasPadrao();
        }

        private void DefinirDatasPadrao()
        {
            dtpDataInicio.SelectedDate = DateTime.Now.Date;
            dtpDataFim.SelectedDate = DateTime.Now.Date;
        }
        #endregion

        #region CARREGAR CONTEÚDO
        /// <summary>
        /// Without a reset the current page is kept, which is how paging and post-update refreshes
        /// reload in place.
        /// </summary>
        public void CarregarVisitaFila(bool reiniciarPaginacao = false)
        {
            // The method reads controls, so calls from other threads are marshalled to the UI
            // thread first.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => CarregarVisitaFila(reiniciarPaginacao));
                return;
            }

            // captura os filtros da UI ANTES de entrar na task
            var nome = tbNome.Text;
            var status = GetStatusSelecionado();
            var blocoValue = blocoSelecionado;
            var unidadeValue = unidadeSelecionado;
            var areaValue = areaSelecionado;
            var condominioValue = condominioSelecionado;
            var dataInicio = dtpDataInicio.SelectedDate;
            var dataFim = dtpDataFim.SelectedDate;

            // Set before the task, so the offset below always uses the reset value.
            if (reiniciarPaginacao)
                paginaAtual = 0;

            // A requested load cancels any pending name debounce.
            timerBusca.Enabled = false;

            // Example: a call taking carga 5 whose query finishes after a later call took 6 is
            // discarded at the check below.
            var carga = ++cargaAtual;

            // The query runs off the UI thread. Overlapping calls are not ordered, so only the
            // most recently requested one sets the list.
            Task.Factory.StartNew(() =>
            {
                // Any failure, including in the UI update, is logged and the list keeps its
                // previous contents.
                try
                {
                    (List<VisitaFila> lista, int total) result = VisitanteController.GetVisitaFila(
                        null,
                        status,
                        PAGINA_TAMANHO,
                        true,
                        paginaAtual * PAGINA_TAMANHO,
                        nome,
                        blocoValue,
                        unidadeValue,
                        areaValue,
                        condominioValue,
                        true,
                        dataInicio,
                        dataFim
                    );

                    this.Dispatcher.Invoke(() =>
                    {
                        if (carga != cargaAtual)
                            return;

                        totalRegistros = result.total;
                        listVisitaFila = result.lista;

                        lvVisitaFila.ItemsSource = listVisitaFila;

                        // Example: page 1 with 30 rows of 75 shows "30 - 60 de 75".
                        tbPagina.Text =
                            $"{paginaAtual * PAGINA_TAMANHO} - " +
                            $"{paginaAtual * PAGINA_TAMANHO + listVisitaFila.Count()} de " +
                            $"{totalRegistros}";
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, "Erro ao carregar a fila do totem: " + ex.Message + " ---- " + ex.StackTrace, null);
                }
            });
        }
        #endregion

        #region CONTROLE BUSCA

        /// <summary>
        /// A missing selection becomes "0", and any value of zero or below means no status filter
        /// (null).
        /// </summary>
        private int? GetStatusSelecionado()
        {
            var status = int.Parse(cbStatus.SelectedValue?.ToString() ?? "0");

            if (status <= 0)
                return null;

            return status;
        }

        /// <summary>
        /// Called with the search control's selection; null clears all four destination filters.
        /// </summary>
        public void GetRetornoControleBusca(ControleBusca.ItenBusca itemSelecionado = null)
        {
            // Reload only when some filter actually changes, e.g. picking the same unit again does
            // nothing.
            var mudou = blocoSelecionado != itemSelecionado?.BlocoId ||
                        unidadeSelecionado != itemSelecionado?.UnidadeId ||
                        areaSelecionado != itemSelecionado?.AreaId ||
                        condominioSelecionado != itemSelecionado?.CondominioId;

            blocoSelecionado = itemSelecionado?.BlocoId;
            unidadeSelecionado = itemSelecionado?.UnidadeId;
            areaSelecionado = itemSelecionado?.AreaId;
            condominioSelecionado = itemSelecionado?.CondominioId;

            if (mudou && !isLoading)
            {
                CarregarVisitaFila(true);
            }
        }
        #endregion

        #region CONTROLE CONTEÚDO

        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer's Elapsed handler runs off the UI thread, so the reload is marshalled
            // through the Dispatcher.
            timerBusca.Enabled = false;

            Dispatcher.Invoke(() =>
            {
                CarregarVisitaFila(true);
            });
        }

        // Debounce: reinicia a espera a cada tecla
        private void tbNome_KeyUp(object sender, KeyEventArgs e)
        {
            // Turning it off and on restarts the 300 ms interval, so only a pause in typing
            // triggers a search.
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void CbStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading)
                return;

            CarregarVisitaFila(true);
        }

        private void DtpData_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading)
                return;

            CarregarVisitaFila(true);
        }
        #endregion

        #region EXIBIÇÃO DETALHE

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on a row open that row's visit.
            AbrirDetalhe((sender as ListViewItem).Content as VisitaFila);
        }

        private void BtDetalhe_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            AbrirDetalhe(button.DataContext as VisitaFila);
        }

        private void AbrirDetalhe(VisitaFila visitaFila)
        {
            try
            {
                if (visitaFila == null)
                    return;

                // Shown modeless with the main window as owner, so the list stays usable.
                var visitaFilaDetalhe = new VisitaFilaDetalhe(visitaFila);
                visitaFilaDetalhe.Owner = GlobalVariables.MainWindow;

                // Refresh the list while keeping the current page after the window changes the
                // visit's status.
                visitaFilaDetalhe.VisitaFilaAtualizada += VisitaFilaDetalhe_VisitaFilaAtualizada;

                visitaFilaDetalhe.Closed += (s, e) =>
                {
                    // Detaching on close keeps the closed window from holding this control's
                    // handler.
                    visitaFilaDetalhe.VisitaFilaAtualizada -= VisitaFilaDetalhe_VisitaFilaAtualizada;

                    DefinirFoco();
                };

                visitaFilaDetalhe.Show();
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, "Erro ao abrir o detalhe da fila do totem: " + ex.Message + " ---- " + ex.StackTrace, null);
            }
        }
        #endregion

        #region REDIRECIONAMENTO FOCO
        /// <summary>
        /// Queued at Render priority rather than run at once, so focus moves after pending work
        /// such as the constructor or a window close.
        /// </summary>
        public void DefinirFoco()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbNome.Focus();

            }), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        private void VisitaFilaDetalhe_VisitaFilaAtualizada()
        {
            CarregarVisitaFila();
        }
        #endregion

        #region EVENTOS
        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarVisitaFila(true);
        }

        public void BtLimpar_Click(object sender, RoutedEventArgs e)
        {
            LimparCamposVisitaFila();
        }

        private void lvVisitaFila_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrumaTamanhoVisitaFila(sender as ListView);
        }

        private void LvVisitaFila_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ArrumaTamanhoVisitaFila(sender as ListView);
        }
        #endregion

        #region PAGINAÇÃO
        private void BtPaginacaoVoltar_Click(object sender, RoutedEventArgs e)
        {
            PaginacaoVoltar();
        }

        private void BtPaginacaoAvancar_Click(object sender, RoutedEventArgs e)
        {
            PaginacaoAvancar();
        }
        #endregion

        #region FUNÇÕES
        public void LimparCamposVisitaFila()
        {
            // Clearing the fields below would otherwise trigger a reload for each change.
            isLoading = true;

            tbNome.Text = "";

            blocoSelecionado = null;
            unidadeSelecionado = null;

            areaSelecionado = null;
            condominioSelecionado = null;

            // Lets subscribers such as tbPesquisaDestino clear their own selection.
            limparBusca?.Invoke();

            // Index -1 leaves no selection, which GetStatusSelecionado reads as no status filter.
            cbStatus.SelectedIndex = -1;

            DefinirDatasPadrao();

            isLoading = false;

            // One reload, from the first page, with all filters reset.
            CarregarVisitaFila(true);
        }

        public event ControleBusca.LimparBuscaControleBusca limparBusca;

        /// <summary>
        /// Sizes columns 1 and 2 as shares of the usable width, fixes columns 3 and 4, and gives
        /// column 0 what remains.
        /// </summary>
        public void ArrumaTamanhoVisitaFila(ListView listView)
        {
            GridView gridView = listView.View as GridView;

            double widthListViewAtual = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            double percentualColuna1 = 0.30; // Nome
            double percentualColuna2 = 0.2;

            // Skips sizing while the list is narrower than a scrollbar, for example before its
            // first layout.
            if (widthListViewAtual < 0)
                return;

            gridView.Columns[1].Width = widthListViewAtual * percentualColuna1;
            gridView.Columns[2].Width = widthListViewAtual * percentualColuna2;
            gridView.Columns[3].Width = 120;
            gridView.Columns[4].Width = 70;

            // Example: ActualWidth 1017 with a 17 scrollbar gives 1000; columns 1-4 take 300, 200,
            // 120 and 70, leaving 1000 - 5 - 690 = 305 for column 0.
            double widthUltimaColuna = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            widthUltimaColuna = widthUltimaColuna - 5; // 5 de margin

            // Uses Width, which already holds the values set above, rather than ActualWidth,
            // which may still reflect the previous layout pass.
            for (int i = 1; i < gridView.Columns.Count; i++)
                widthUltimaColuna = widthUltimaColuna - gridView.Columns[i].Width;

            // If the other columns already fill the width, column 0 keeps its previous width.
            if (widthUltimaColuna < 0)
                return;

            gridView.Columns[0].Width = widthUltimaColuna;
        }

        private void PaginacaoAvancar()
        {
            // Stops on the last page. Example: 61 records allow pages 0-2, so page 2 stops; with
            // 60 records pages 0-1 exist and the second test stops page 1; with 0 records page 0
            // stops.
            if ((paginaAtual >= totalRegistros / PAGINA_TAMANHO) || ((paginaAtual == totalRegistros / PAGINA_TAMANHO - 1) && (totalRegistros % PAGINA_TAMANHO == 0)))
                return;

            paginaAtual += 1;

            CarregarVisitaFila();
        }

        private void PaginacaoVoltar()
        {
            if (paginaAtual <= 0)
                return;

            paginaAtual -= 1;

            CarregarVisitaFila();
        }

        /// <summary>
        /// Left-pads with zeros to 10 characters, e.g. "123" becomes "0000000123"; longer values
        /// are returned unchanged.
        /// </summary>
        public static string AdicionarZeros(string valor)
        {
            while (valor.Length < 10)
            {
                valor = "0" + valor;
            }

            return valor;
        }
        #endregion
    }
}
