/*
 * Lists visitors for the access-control screen and pages them 30 at a time. The filters are
 * name/document, card number, shortcut number, entry and exit dates, visitor type, active or
 * expired visits, inside-the-condominium, and a block, unit, area or condominium picked in the
 * search control. Every reload goes through CarregarControleAcesso, which reads the filters on the
 * UI thread, counts and fetches one page on a background task and hands the rows back through the
 * Dispatcher. Typing restarts a 300 ms one-shot timer, and a static cancellation source lets a
 * newer load cancel an older one. IsLoading keeps selection handlers from reloading while code
 * sets filters, and the same filters feed a CSV export of the whole result.
 */
using Integrador.Controller;
using Integrador.Utility;
using Integrador.View.Control;
using System;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para VisitantesExibicao.xaml
    /// </summary>
    public partial class ListaVisitantes : UserControl, INavigationAware<FiltroBuscaVisitante>
    {
        /// <summary>
        /// Debounce timer for the text filters: each keystroke restarts it, so a reload runs only
        /// 300 ms after the last change; the constructor makes it one-shot.
        /// </summary>
        System.Timers.Timer timerBusca = new System.Timers.Timer()
        {
            Interval = 300
        };

        private MiveMex.Support.SortableBindingList<MiveMex.DB.Repository.VisitanteRepository.VisitanteRow> listaVisitantes;
        /// <summary>
        /// Zero-based page index, multiplied by PAGINA_TAMANHO to get the rows to skip; reset to 0
        /// inside the load task when the caller asks for a fresh pagination.
        /// </summary>
        private int paginaAtual = 0;
        /// <summary>
        /// Row count of the last filtered query, written from the background task and read by
        /// PaginacaoAvancar to find the last page.
        /// </summary>
        private int totalRegistros;

        /// <summary>
        /// Row shape for a visit: local occurrence id, optional visitor and device ids, name, unit,
        /// block, optional entry and exit times and a finished flag.
        /// </summary>
        private class VisitaRow
        {
            public int ocorrencia_id_local { get; set; }

            public int? visitante_id_local { get; set; }

            public int? dispositivo_id_local { get; set; }

            public string nome { get; set; }

            public string unidade { get; set; }

            public string bloco { get; set; }

            public DateTime? entrada { get; set; }

            public DateTime? saida { get; set; }

            public bool finalizada { get; set; }
        }
        /// <summary>
        /// Row shape for an access authorization, with a parameterless constructor and one that
        /// copies all six values.
        /// </summary>
        private class AutAcessoRow
        {
            public int id_local { get; set; }
            public string nome { get; set; }
            public string unidade { get; set; }
            public string bloco { get; set; }
            public DateTime? inicio { get; set; }
            public DateTime? fim { get; set; }
            public AutAcessoRow() { }

            public AutAcessoRow(int id_local, string nome, string unidade, string bloco, DateTime? inicio, DateTime? fim)
            {
                this.id_local = id_local;
                this.nome = nome;
                this.unidade = unidade;
                this.bloco = bloco;
                this.inicio = inicio;
                this.fim = fim;
            }
        }

        /// <summary>
        /// Rows per page; used for Skip/Take, for the range text under the list and for the
        /// last-page test.
        /// </summary>
        private const int PAGINA_TAMANHO = 30;
        /// <summary>
        /// Set by any key press in a date picker's text box; lets PART_TextBox_LostFocus_entrada
        /// reparse only when the user typed something.
        /// </summary>
        private bool digitado = false;

        /// <summary>
        /// While true, the selection and check handlers skip their reload, so several filters can
        /// be set in code followed by a single load.
        /// </summary>
        public bool IsLoading = true;
        /// <summary>
        /// Raised by LimparCamposVisita; the constructor subscribes the search control's own
        /// clearing handler.
        /// </summary>
        public event ControleBusca.LimparBuscaControleBusca limparBusca;

        /// <summary>
        /// Both flags are forwarded to SetFiltroECarregaBusca, so a control built with null or
        /// false starts with the two visit checkboxes unchecked.
        /// </summary>
        public ListaVisitantes(bool? iniciaComVisitantasAtivas = false, bool? iniciaComVisitantasExpiradas = false)
        {
            IsLoading = true;

            InitializeComponent();

            // One-shot timer: Elapsed fires once per restart and never repeats until a text change
            // enables it again.
            timerBusca.AutoReset = false;
            timerBusca.Elapsed += OnTimedEvent;

            // Clearing this screen's filters also clears the search control through this
            // subscription.
            limparBusca += tbPesquisa.LimparBuscaEventoInvocado;

            // Resets every filter, loads the type combo and runs the first search; IsLoading stays
            // true throughout so no handler starts its own load.
            SetFiltroECarregaBusca(iniciaComVisitantasAtivas, iniciaComVisitantasExpiradas);
            IsLoading = false;

        }

        #region Acoes Relatório

        /// <summary>
        /// Opens the button's context menu below the button on a left click, instead of requiring a
        /// right click.
        /// </summary>
        private void BtAcoesRelatorio_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button?.ContextMenu != null)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Exports every row matching the current filters (not just the visible page) to CSV,
        /// reading the filters here on the UI thread before the background task starts.
        /// </summary>
        private void ExportarCsv_Click(object sender, RoutedEventArgs e)
        {
            var nomeDocumento = Utility.Util.RemoverAcentos(tbNomeDocumento.Text);
            var numCartaoText = tbNumCartao.Text;
            var numAtalhoText = tbNumAtalho.Text;
            var dtEntradaText = dtpEntrada.Text;
            var dtSaidaText = dtpSaida.Text;
            var visitasAtivas = cbVisitasAtivas.IsChecked ?? false;
            var visitaExpirada = cbVisitaExpirada.IsChecked ?? false;
            var tipoVisitante = cbTipoVisitante.SelectedValue;
            var blocoValue = blocoSelecionado;
            var unidadeValue = unidadeSelecionado;
            var areaValue = areaSelecionado;
            // Always null here, exactly as in CarregarControleAcesso, so both queries receive the
            // same arguments.
            int? condominioFiltroId = null;
            var condominioId = condominioSelecionado;

            var dentroDoCondominio = cbDentroCond.IsChecked ?? false;

            // Replaces the shared cancellation source without cancelling the previous one; a later
            // load or timer tick cancels this export through CancelQuery.
            var token = NovoTokenDeBusca();

            // The database work runs on a pool thread; only the empty-result message and the CSV
            // call go back to the UI thread.
            Task.Factory.StartNew(() =>
            {
                timerBusca.Enabled = false;

                using (var context = new MiveMex.DB.IntegradorDbContext())
                {
                    try
                    {
                        var query = MiveMex.DB.Repository.VisitanteRepository.QueryControleAcesso(
                            context,
                            GlobalVariables.ID_CONDOMINIO,
                            GlobalVariables.COND_PAI,
                            condominioFiltroId,
                            nomeDocumento,
                            numCartaoText,
                            numAtalhoText,
                            dtEntradaText,
                            dtSaidaText,
                            visitasAtivas,
                            visitaExpirada,
                            tipoVisitante,
                            blocoValue,
                            unidadeValue,
                            areaValue,
                            condominioId,
                            dentroDoCondominio
                        );
                        // An empty logger turns off Entity Framework's SQL logging for this
                        // context.
                        context.Database.Log = s => { };
                        // Blocking on .Result is fine here because this runs on a background task;
                        // a failure or cancellation surfaces wrapped in AggregateException.
                        totalRegistros = query.CountAsync(token).Result;

                        // No Skip/Take, so the whole ordered result is materialized and projected
                        // to the nine columns written to the file.
                        var listaVisitantes = query.OrderBy(x => x.Nome).ToListAsync(token).Result.Select(x =>
                        {
                            return new
                            {
                                x.NomeBusca,
                                x.Documento,
                                x.VisitanteTipoNome,
                                x.placa,
                                x.BlocoNome,
                                x.UnidadeNome,
                                x.CondominioNome,
                                x.dtIni,
                                x.dtFim
                            };
                        }).ToList();

                        // A newer load cancelled this token while the query ran; the stale result
                        // is dropped without a message.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        this.Dispatcher.Invoke(() =>
                        {
                            // With no rows the user gets an info box and no file is produced.
                            if (!listaVisitantes.Any())
                            {
                                MessageBoxPersonalizada.Show(
                                    Application.Current?.MainWindow,
                                    "Não há registros para exportar.",
                                    "Exportação",
                                    "info"
                                );
                                return;
                            }

                            RelattorioController.ExportListToCsv(listaVisitantes);
                        }, DispatcherPriority.Input, token);
                    }
                    catch (Exception ex)
                    {
                        // Cancellation is silent: no log and no message box.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Logging is skipped when the caught exception is exactly EntityException
                        // or SocketException, or when its direct inner exception is a
                        // TaskCanceledException; any other failure is logged with the whole
                        // inner-exception chain.
                        if (ex.GetType() != typeof(EntityException))
                        {
                            if (ex.GetType() != typeof(SocketException))
                            {
                                if (ex.InnerException?.GetType() != typeof(TaskCanceledException))
                                {
                                    MiveMex.Support.LogManager.Add(
                                        MiveMex.Enumeration.ModuloTipo.Util,
                                        Utility.Util.GetIPMachine(),
                                        MiveMex.Enumeration.LogTipo.Erro,
                                        $"Erro ao carregar relatorio do controle de acesso, não foi possivel carregar lista de visitantes: {DescreverExcecao(ex)} ---- {ex.StackTrace}"
                                    );
                                }
                            }
                        }
                        // Whether or not the failure was logged, the user is told the export
                        // failed.
                        this.Dispatcher.Invoke(() =>
                        {
                            MessageBoxPersonalizada.Show(
                                Application.Current?.MainWindow,
                                "Não foi possível exportar o relatório.",
                                "Exportação",
                                "info"
                            );
                        });
                        return;
                    }
                }
            }, token);
        }

        #endregion Acoes Relatório

        /// <summary>
        /// Order matters: LimparCamposVisita sets IsLoading back to false on exit, so it is raised
        /// again here before the checkboxes are set, keeping their Checked handlers from reloading;
        /// one reload then runs at the end with pagination reset.
        /// </summary>
        public void SetFiltroECarregaBusca(bool? iniciaComVisitantasAtivas = false, bool? iniciaComVisitantasExpiradas = false)
        {
            LimparCamposVisita();
            IsLoading = true;

            Carregar();
            DefinirFoco();

            if (iniciaComVisitantasAtivas ?? false)
            {
                cbVisitasAtivas.IsChecked = true;
            }
            if (iniciaComVisitantasExpiradas ?? false)
            {
                cbVisitaExpirada.IsChecked = true;
            }

            IsLoading = false;
            CarregarControleAcesso(true);
        }

        /// <summary>
        /// A null parameter makes both flags null, which SetFiltroECarregaBusca treats as false.
        /// </summary>
        public void OnNavigatedTo(FiltroBuscaVisitante parametro)
        {
            SetFiltroECarregaBusca(parametro?.iniciaComVisitantasAtivas, parametro?.iniciaComVisitantasExpiradas);
        }

        public void OnNavigatedFrom() { }

        /// <summary>
        /// The facial-search button is shown only when visitor pre-registration is enabled, then
        /// the visitor-type combo is filled.
        /// </summary>
        public void Carregar()
        {
            if (GlobalVariables.PRE_CADASTRA_VISITANTE)
            {
                btPesquisarFacial.Visibility = Visibility.Visible;
            }
            else
            {
                btPesquisarFacial.Visibility = Visibility.Collapsed;
            }

            Combo.CarregarTipoVisitante(ref cbTipoVisitante, true, true);
        }

        /// <summary>
        /// Focus is posted at Render priority rather than set directly, so it lands after pending
        /// layout or window activation on the dispatcher.
        /// </summary>
        public void DefinirFoco()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                tbNomeDocumento.Focus();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Sizes the visitor list columns: column 0 gets 28% and column 1 gets 14% of the width
        /// minus the scrollbar, column 3 is fixed at 140 and column 4 at 35, and column 2 takes
        /// what remains.
        /// </summary>
        public void ArrumaTamanhoVisitante(ListView listView)
        {
            GridView gridView = listView.View as GridView;
            double totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double imageWidthPercent = 0.28;
            double tipoWidthPercent = 0.14;

            // Before layout ActualWidth can be smaller than the scrollbar width; nothing is
            // resized then.
            if (totalWidth < 0)
            {
                return;
            }

            gridView.Columns[0].Width = totalWidth * imageWidthPercent;
            gridView.Columns[1].Width = totalWidth * tipoWidthPercent;
            gridView.Columns[3].Width = 140;

            gridView.Columns[4].Width = 35;

            // Example: a 1000-wide list with a 17-wide scrollbar gives 983, minus 35 of margin,
            // minus the other columns' ActualWidth; column 2 gets the rest, and when that is
            // negative it keeps its old width.
            double remainingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            remainingWidth -= 35;
            // Column 2 is skipped because it is the one being sized; ActualWidth is the rendered
            // width and may still show the previous layout.
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                if (i != 2)
                {
                    remainingWidth -= gridView.Columns[i].ActualWidth;
                }
            }
            if (remainingWidth < 0)
            {
                return;
            }

            gridView.Columns[2].Width = remainingWidth;
        }

        /// <summary>
        /// Same scheme for a visit list: columns 1 and 2 get 14% each, columns 3 and 4 get 18%
        /// each, column 5 is 40, and column 0 fills the remainder after a 45 margin.
        /// </summary>
        public void ArrumaTamanhoVisita(ListView listView)
        {
            GridView gridView = listView.View as GridView;
            double totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double nomeWidthPercent = 0.14;
            double unidadeWidthPercent = 0.14;
            double entradaWidthPercent = 0.18;
            double saidaWidthPercent = 0.18;


            if (totalWidth < 0)
            {
                return;
            }

            gridView.Columns[1].Width = totalWidth * nomeWidthPercent;
            gridView.Columns[2].Width = totalWidth * unidadeWidthPercent;
            gridView.Columns[3].Width = totalWidth * entradaWidthPercent;
            gridView.Columns[4].Width = totalWidth * saidaWidthPercent;
            gridView.Columns[5].Width = 40;

            double remainingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            remainingWidth -= 45;
            for (int i = 1; i < gridView.Columns.Count; i++)
            {
                remainingWidth -= gridView.Columns[i].ActualWidth;
            }
            if (remainingWidth < 0)
            {
                return;
            }

            gridView.Columns[0].Width = remainingWidth;
        }

        /// <summary>
        /// Walks up the visual tree from current (current included) and returns the first element
        /// of type T, or null at the root.
        /// </summary>
        private T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Resets every filter control and the four ids chosen in the search control, then raises
        /// limparBusca and focuses the name field.
        /// </summary>
        public void LimparCamposVisita(object sender = null)
        {
            // Guards the combo and checkbox handlers; the text box TextChanged handlers don't read
            // IsLoading, so clearing their text still restarts the search timer.
            IsLoading = true;

            tbNomeDocumento.Text = "";
            tbNumCartao.Text = "";
            tbNumAtalho.Text = "";

            cbTipoVisitante.SelectedIndex = -1;

            dtpEntrada.SelectedDate = null;
            dtpSaida.SelectedDate = null;

            // Setting SelectedDate to null does not always clear text typed into the picker, so
            // the template's text box is blanked too.
            TextBox textBox = FindDatePickerTextBox(dtpEntrada);
            if (textBox != null)
            {
                textBox.Text = "";
            }

            textBox = FindDatePickerTextBox(dtpSaida);
            if (textBox != null)
            {
                textBox.Text = "";
            }

            cbVisitasAtivas.IsChecked = false;
            cbVisitaExpirada.IsChecked = false;

            blocoSelecionado = null;
            unidadeSelecionado = null;
            areaSelecionado = null;
            condominioSelecionado = null;

            IsLoading = false;

            limparBusca?.Invoke();

            tbNomeDocumento.Focus();
        }

        /// <summary>
        /// Builds one log line from the exception and its inner exceptions, joined by " =&gt; ", as
        /// "[full type name] message".
        /// </summary>
        private static string DescreverExcecao(Exception ex)
        {
            var sb = new StringBuilder();
            int depth = 0;
            // depth counts the entries appended, so the loop stops after 10 entries even when the
            // chain is longer or circular.
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (depth++ > 0) sb.Append(" => ");
                sb.Append("[").Append(current.GetType().FullName).Append("] ").Append(current.Message);

                // The SqlState property is looked up by reflection, so any provider exception that
                // exposes one as a string adds it to the line.
                var sqlState = current.GetType().GetProperty("SqlState")?.GetValue(current) as string;
                if (!string.IsNullOrEmpty(sqlState))
                    sb.Append($" (SqlState {sqlState})");

                if (depth >= 10) break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Static, so one source is shared by every instance of this control; it always holds the
        /// most recently issued token.
        /// </summary>
        static CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Cancels whichever search or export took the latest token; a no-op before the first one.
        /// </summary>
        static void CancelQuery()
        {
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Creates a fresh source and keeps it in the static field; the previous source is
        /// replaced, not cancelled.
        /// </summary>
        static CancellationToken NovoTokenDeBusca()
        {
            return (cancellationTokenSource = new CancellationTokenSource()).Token;
        }

        /// <summary>
        /// Central reload. reiniciarPaginacao true goes back to page 0 after a filter change; false
        /// keeps the current page for paging or after a save.
        /// </summary>
        public void CarregarControleAcesso(bool reiniciarPaginacao)
        {
            // Called from the timer's pool thread or from other windows; the call is re-run
            // synchronously on the UI thread, since the filter controls can only be read there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    CarregarControleAcesso(reiniciarPaginacao);
                });
                return;
            }

            var nomeDocumento = Utility.Util.RemoverAcentos(tbNomeDocumento.Text);
            var numCartaoText = tbNumCartao.Text;
            var numAtalhoText = tbNumAtalho.Text;
            var dtEntradaText = dtpEntrada.Text;
            var dtSaidaText = dtpSaida.Text;
            var visitasAtivas = cbVisitasAtivas.IsChecked ?? false;
            var visitaExpirada = cbVisitaExpirada.IsChecked ?? false;
            var tipoVisitante = cbTipoVisitante.SelectedValue;
            var blocoValue = blocoSelecionado;
            var unidadeValue = unidadeSelecionado;
            var areaValue = areaSelecionado;
            int? condominioFiltroId = null;
            var condominioId = condominioSelecionado;

            var dentroDoCondominio = cbDentroCond.IsChecked ?? false;

            // Each load cancels the latest search or export and takes a new token, so results
            // from an older load that finish late are discarded by the cancellation checks below.
            CancelQuery();
            var token = NovoTokenDeBusca();

            // Query and count run off the UI thread; the token also keeps the task from starting
            // if it is cancelled first.
            Task.Factory.StartNew(() =>
            {
                // The reset happens inside the task, after the token is taken, so the page index
                // and the query use the same value.
                if (reiniciarPaginacao)
                {
                    paginaAtual = 0;
                }

                timerBusca.Enabled = false;

                using (var context = new MiveMex.DB.IntegradorDbContext())
                {
                    try
                    {
                        var query = MiveMex.DB.Repository.VisitanteRepository.QueryControleAcesso(
                            context,
                            GlobalVariables.ID_CONDOMINIO,
                            GlobalVariables.COND_PAI,
                            condominioFiltroId,
                            nomeDocumento,
                            numCartaoText,
                            numAtalhoText,
                            dtEntradaText,
                            dtSaidaText,
                            visitasAtivas,
                            visitaExpirada,
                            tipoVisitante,
                            blocoValue,
                            unidadeValue,
                            areaValue,
                            condominioId,
                            dentroDoCondominio
                        );
                        context.Database.Log = s => { };
                        // The count covers all pages, for the range text and the last-page test;
                        // .Result blocks only this pool thread.
                        totalRegistros = query.CountAsync(token).Result;

                        // Example: page 2 skips 60 rows and takes up to 30. The list is
                        // materialized here, but Select is deferred: the colour and destination
                        // code runs each time the result is enumerated, on the UI thread.
                        var listaVisitantes = query.OrderBy(x => x.Nome).Skip(paginaAtual * PAGINA_TAMANHO).Take(PAGINA_TAMANHO).ToListAsync(token).Result.Select(x =>
                        {
                            // Rows in the blacklist group get a dark background with light text
                            // and a darker hover colour; all other rows are transparent with grey
                            // text.
                            x.CorFundo = x.GrupoId == GlobalVariables.GRUPO_LISTA_NEGRA_ID ? "#232423" : "Transparent";
                            x.CorFonte = x.GrupoId == GlobalVariables.GRUPO_LISTA_NEGRA_ID ? "#EEEEEE" : "#666666";
                            x.CorMouseOver = x.GrupoId == GlobalVariables.GRUPO_LISTA_NEGRA_ID ? "#565755" : "#f0f0f0";

                            // With a condominium list the destination reads condominium over
                            // "block - unit"; otherwise it reads unit over block.
                            if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() ?? false)
                            {
                                x.DestinoLinha1 = x.CondominioNome;
                                x.DestinoLinha2 = $"{x.BlocoNome} - {x.UnidadeNome}";
                            }
                            else
                            {
                                x.DestinoLinha1 = x.UnidadeNome;
                                x.DestinoLinha2 = x.BlocoNome;
                            }

                            return x;
                        });

                        // A newer load cancelled this one, so its rows never reach the list.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // The token passed to Invoke lets the update be dropped if a newer load
                        // cancels before the dispatcher runs it.
                        this.Dispatcher.Invoke(() =>
                        {
                            lvVisitantes.ItemsSource = listaVisitantes;
                            // Shows a zero-based range: on page 2 with 15 rows and 75 in total it
                            // reads "60 - 75 de 75".
                            tbPagina.Text = $"{(paginaAtual * PAGINA_TAMANHO)} - " +
                                        $"{(paginaAtual * PAGINA_TAMANHO) + listaVisitantes.Count()}" +
                                        $" de {totalRegistros}";

                            // The empty state offers to register a new visitor using what was
                            // searched for, unless the name field is blank.
                            if (!lvVisitantes.HasItems)
                            {
                                emptyState.Visibility = Visibility.Visible;

                                var nomeDoc = tbNomeDocumento.Text;

                                if (string.IsNullOrWhiteSpace(nomeDoc))
                                {
                                    tbDesejaCadastrar.Visibility = Visibility.Collapsed;
                                    tbDadosPesquisados.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    // The prompt's wording is switched by text replacement, so it
                                    // alternates between "esses dados" and "esse CPF" on each
                                    // search.
                                    if (Utility.Util.ValidarCPF(nomeDoc))
                                    {
                                        tbDesejaCadastrar.Text = tbDesejaCadastrar.Text.Replace("esses dados", "esse CPF");
                                        // Dots, dashes and underscores are stripped and the digits
                                        // are reformatted, so 12345678901 becomes 123.456.789-01.
                                        nomeDoc = Convert.ToUInt64(nomeDoc.Replace(".", "").Replace("-", "").Replace("_", "")).ToString(@"000\.000\.000\-00");



                                        // Input shorter than 12 characters shows the formatted
                                        // CPF; longer input shows up to its first 15 characters
                                        // plus "...", so an already formatted 14-character CPF is
                                        // shown whole with "..." appended.
                                        var parseNomeDocumento = tbNomeDocumento.Text.Length < 12 ? nomeDoc : tbNomeDocumento.Text.Substring(0, Math.Min(15, tbNomeDocumento.Text.Length)) + "...";
                                        tbDadosPesquisados.Text = $"\"{parseNomeDocumento}\"";
                                        tbDesejaCadastrar.Visibility = Visibility.Visible;
                                        tbDadosPesquisados.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        tbDesejaCadastrar.Text = tbDesejaCadastrar.Text.Replace("esse CPF", "esses dados");

                                        // Example: a 20-character name shows its first 15
                                        // characters followed by "..."; anything under 12
                                        // characters is shown as typed.
                                        var parseNomeDoc = tbNomeDocumento.Text.Length < 12 ? tbNomeDocumento.Text : tbNomeDocumento.Text.Substring(0, Math.Min(15, tbNomeDocumento.Text.Length)) + "...";
                                        tbDadosPesquisados.Text = $"\"{parseNomeDoc}\"";
                                        tbDesejaCadastrar.Visibility = Visibility.Visible;
                                        tbDadosPesquisados.Visibility = Visibility.Visible;
                                    }
                                }


                            }
                            else
                            {
                                emptyState.Visibility = Visibility.Collapsed;
                                tbDesejaCadastrar.Visibility = Visibility.Collapsed;
                                tbDadosPesquisados.Visibility = Visibility.Collapsed;
                            }
                        }, DispatcherPriority.Input, token);
                    }
                    catch (Exception ex)
                    {
                        // Cancellation by a newer load ends quietly; the list keeps showing the
                        // previous results.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // Exact type checks, as in the export, so only the direct inner exception
                        // is checked for a cancelled task.
                        if (ex.GetType() != typeof(EntityException))
                        {
                            if (ex.GetType() != typeof(SocketException))
                            {
                                if (ex?.InnerException?.GetType() != typeof(TaskCanceledException))
                                {
                                    MiveMex.Support.LogManager.Add(
                                        MiveMex.Enumeration.ModuloTipo.Util,
                                        Utility.Util.GetIPMachine(),
                                        MiveMex.Enumeration.LogTipo.Erro,
                                        $"Erro ao carregar controle de acesso, não foi possivel carregar lista de visitantes: {DescreverExcecao(ex)} ---- {ex.StackTrace}"
                                    );
                                }
                            }
                        }
                        return;
                    }
                }
            }, token);
        }

        /// <summary>
        /// Returns the picker's template part named PART_TextBox, or null when the picker has no
        /// template.
        /// </summary>
        private TextBox FindDatePickerTextBox(DatePicker datePicker)
        {
            if (datePicker.Template != null)
            {
                return (System.Windows.Controls.Primitives.DatePickerTextBox)datePicker.Template.FindName("PART_TextBox", datePicker);
            }
            return null;
        }

        /// <summary>
        /// Runs on a pool thread because the timer has no synchronizing object, so the reload is
        /// marshalled to the UI thread with Dispatcher.Invoke.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // The in-flight search is cancelled here and again inside CarregarControleAcesso; only
            // the newest token survives.
            CancelQuery();

            timerBusca.Enabled = false;
            this.Dispatcher.Invoke(() => { CarregarControleAcesso(true); });
        }

        /// <summary>
        /// Double-clicking a row opens the editor for that visitor; anything that isn't a
        /// VisitanteRow is ignored.
        /// </summary>
        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var itemAtual = ((ListViewItem)sender).Content as MiveMex.DB.Repository.VisitanteRepository.VisitanteRow;

                if (itemAtual == null)
                {
                    return;
                }

                var nomeVisita = itemAtual.Nome;

                CarregarNovoVisitante(itemAtual);
            }
            catch (Exception ex)
            {
                // Failures are logged with the time and the logged-in user's name instead of being
                // rethrown.
                MiveMex.Support.LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, "Log Visitante exceção - " + DateTime.Now.ToString("G") + " Usuário: " + GlobalVariables.PessoaLogada?.nome + " - Exceção: " + ex.Message + "----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens a modeless editor for the row's visitor and authorization and stores it as the
        /// main window's current visitor editor.
        /// </summary>
        private void CarregarNovoVisitante(MiveMex.DB.Repository.VisitanteRepository.VisitanteRow visitanteRow)
        {
            var janela = new NovoVisitante(visitanteRow.visitante_id_local, visitanteRow.autorizacao_id_local, null, visitanteRow.tipoId);
            GlobalVariables.MainWindow.novoVisitante = janela;
            // A save reloads the current page (pagination kept), so the edited row refreshes in
            // place.
            janela.VisitanteCadastrado += VisitanteCadastrado_VisitanteCadastrado;
            janela.Owner = Application.Current.MainWindow;
            // On close the handler is removed and the global reference cleared only if it still
            // points to this window, since another editor may have replaced it meanwhile.
            janela.Closed += (s, x) =>
            {
                janela.VisitanteCadastrado -= VisitanteCadastrado_VisitanteCadastrado;
                if (GlobalVariables.MainWindow.novoVisitante == janela)
                {
                    GlobalVariables.MainWindow.novoVisitante = null;
                }
                DefinirFoco();
            };
            janela.Show();
        }

        /// <summary>
        /// Per-row button: the row comes from the button's DataContext, and null is ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var itemAtual = (sender as Button).DataContext as MiveMex.DB.Repository.VisitanteRepository.VisitanteRow;

            if (itemAtual == null)
            {
                return;
            }

            CarregarNovoVisitante(itemAtual);
        }

        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarControleAcesso(true);
        }

        /// <summary>
        /// LimparCamposVisita only clears the filters; the explicit reload with pagination reset
        /// brings back the unfiltered list.
        /// </summary>
        private void BtLimpar_Click(object sender, RoutedEventArgs e)
        {
            LimparCamposVisita();
            CarregarControleAcesso(true);
            tbNomeDocumento.Focus();
        }

        private void LvVisitantes_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrumaTamanhoVisitante(sender as ListView);
        }

        /// <summary>
        /// Raised by an editor after a save; reloads without moving back to page 0.
        /// </summary>
        private void VisitanteCadastrado_VisitanteCadastrado()
        {
            CarregarControleAcesso(false);
        }

        private void BtPaginacaoVoltar_Click(object sender, RoutedEventArgs e)
        {
            PaginacaoVoltar();
        }

        private void BtPaginacaoAvancar_Click(object sender, RoutedEventArgs e)
        {
            PaginacaoAvancar();
        }

        /// <summary>
        /// Moves forward unless already on the last page. Example: 75 rows give 75/30 = 2, so pages
        /// 0 to 2 exist; 60 rows also give 2, but the second test stops at page 1 because 60
        /// divides evenly; 0 rows block paging at page 0.
        /// </summary>
        private void PaginacaoAvancar()
        {
            if (((paginaAtual >= totalRegistros / PAGINA_TAMANHO) || (paginaAtual == (totalRegistros / PAGINA_TAMANHO) - 1) && totalRegistros % PAGINA_TAMANHO == 0))
            {
                return;
            }

            paginaAtual = paginaAtual + 1;

            CarregarControleAcesso(false);
        }

        /// <summary>
        /// Stays on page 0; otherwise reloads the previous page without resetting.
        /// </summary>
        private void PaginacaoVoltar()
        {
            if (paginaAtual <= 0)
            {
                return;
            }

            paginaAtual = paginaAtual - 1;
            CarregarControleAcesso(false);
        }

        /// <summary>
        /// Skipped while IsLoading, so clearing the combo in LimparCamposVisita or filling it in
        /// Carregar doesn't start extra loads.
        /// </summary>
        private void CbTipoVisitante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoading)
            {
                CarregarControleAcesso(true);
            }
        }

        private void CbBloco_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoading)
            {
                CarregarControleAcesso(true);
            }
        }

        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoading)
            {
                CarregarControleAcesso(true);
            }
        }

        /// <summary>
        /// Turning the timer off and on restarts its 300 ms countdown: typing "Ana" with keys 100
        /// ms apart gives one reload, 300 ms after the "a".
        /// </summary>
        private void TbNomeDocumento_TextChanged(object sender, TextChangedEventArgs e)
        {
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void TbNumCartao_TextChanged(object sender, TextChangedEventArgs e)
        {
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        /// <summary>
        /// Opens an empty editor prefilled with the text typed in the name field.
        /// </summary>
        private void BtNovoVisitante_Click(object sender, RoutedEventArgs e)
        {
            var nomeVisita = tbNomeDocumento.Text;

            int? visitante_id_local = null;
            int? autorizacao_id_local = null;

            var janela = new NovoVisitante(visitante_id_local, autorizacao_id_local, nomeVisita, null);
            GlobalVariables.MainWindow.novoVisitante = janela;
            GlobalVariables.MainWindow.novoVisitante.Owner = GlobalVariables.MainWindow;
            GlobalVariables.MainWindow.novoVisitante.Show();
            // Subscribed after Show; on close the list reloads from page 0 whether or not anything
            // was saved.
            GlobalVariables.MainWindow.novoVisitante.Closed += (s, x) =>
            {
                CarregarControleAcesso(true);
                DefinirFoco();
                if (GlobalVariables.MainWindow.novoVisitante == janela)
                {
                    GlobalVariables.MainWindow.novoVisitante = null;
                }
            };
        }

        private void CbVisitasAtivas_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoading)
            {
                CarregarControleAcesso(true);
            }
        }

        private void TbNumAtalho_TextChanged(object sender, TextChangedEventArgs e)
        {
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        /// <summary>
        /// Ids chosen in the search control; null means no filter. They're passed to both queries
        /// and cleared by LimparCamposVisita.
        /// </summary>
        int? blocoSelecionado;
        int? unidadeSelecionado;
        int? areaSelecionado;
        int? condominioSelecionado;

        /// <summary>
        /// Receives the search control's choice (null when cleared), stores its four ids and
        /// reloads only if any id changed.
        /// </summary>
        public void GetRetornoControleBusca(ControleBusca.ItenBusca itemSelecionado = null)
        {
            bool necessarioCarregarNovamente = false;
            // A null item makes every new id null, so a reload happens only when a filter was set
            // before.
            if ((blocoSelecionado != itemSelecionado?.BlocoId) || (unidadeSelecionado != itemSelecionado?.UnidadeId) || (areaSelecionado != itemSelecionado?.AreaId) || (condominioSelecionado != itemSelecionado?.CondominioId))
            {
                necessarioCarregarNovamente = true;
            }
            blocoSelecionado = itemSelecionado?.BlocoId;
            unidadeSelecionado = itemSelecionado?.UnidadeId;
            areaSelecionado = itemSelecionado?.AreaId;
            condominioSelecionado = itemSelecionado?.CondominioId;

            if (necessarioCarregarNovamente)
            {
                CarregarControleAcesso(true);
            }

            // A cleared choice ends here, without refocusing or touching the dates.
            if (itemSelecionado == null)
            {
                return;
            }

            DefinirFoco();

            // Picking an area limits entry and exit to today.
            if (itemSelecionado.AreaId != null)
            {
                dtpEntrada.SelectedDate = DateTime.Now.Date;
                dtpSaida.SelectedDate = DateTime.Now.Date;
            }
            // Restarting the timer schedules one more debounced reload 300 ms later, which also
            // picks up the dates just set.
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void dtpEntrada_LostFocus(object sender, RoutedEventArgs e)
        {
            DatePicker datePicker = sender as DatePicker;
            // Text typed as dd/MM/yyyy is applied as the selected date.
            if (datePicker != null && DateTime.TryParseExact(datePicker.Text, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
            {
                datePicker.SelectedDate = parsedDate;
            }
        }
        /// <summary>
        /// Shorthand for the exit date: "15" means day 15 of the current month and year when that
        /// day exists; "15/3" means 15 March of the current year; anything else is parsed in full
        /// or, failing that, clears the date.
        /// </summary>
        private void PART_TextBox_LostFocus_saida(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                string inputDate = textBox.Text;
                DateTime currentDate = DateTime.Now;

                string[] dateParts = inputDate.Split('/');

                if (dateParts.Length == 1 && int.TryParse(dateParts[0], out int day) && day >= 1 && day <= DateTime.DaysInMonth(currentDate.Year, currentDate.Month))
                {
                    dtpSaida.SelectedDate = new DateTime(currentDate.Year, currentDate.Month, day);
                }
                else if (dateParts.Length == 2 && int.TryParse(dateParts[0], out day) && int.TryParse(dateParts[1], out int month))
                {
                    dtpSaida.SelectedDate = new DateTime(currentDate.Year, month, day);
                }
                else if (DateTime.TryParse(inputDate, out DateTime parsedDate))
                {
                    dtpSaida.SelectedDate = parsedDate;
                }
                else
                {
                    dtpSaida.SelectedDate = null;
                }
            }
        }

        /// <summary>
        /// Same shorthand for the entry date, applied only after a key press; the day-only form has
        /// no range check, so "40" makes the DateTime constructor throw and lands in the catch.
        /// </summary>
        private void PART_TextBox_LostFocus_entrada(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reset at once, so a later focus loss without typing leaves the picker's own
                // value alone.
                if (digitado)
                {
                    digitado = false;

                    TextBox textBox = sender as TextBox;
                    if (textBox != null)
                    {
                        string inputDate = textBox.Text;
                        DateTime currentDate = DateTime.Now;

                        string[] dateParts = inputDate.Split('/');

                        if (dateParts.Length == 1 && int.TryParse(dateParts[0], out int day))
                        {
                            dtpEntrada.SelectedDate = new DateTime(currentDate.Year, currentDate.Month, day);
                        }
                        else if (dateParts.Length == 2 && int.TryParse(dateParts[0], out day) && int.TryParse(dateParts[1], out int month))
                        {
                            dtpEntrada.SelectedDate = new DateTime(currentDate.Year, month, day);
                        }
                        else if (DateTime.TryParse(inputDate, out DateTime parsedDate))
                        {
                            dtpEntrada.SelectedDate = parsedDate;
                        }
                        else
                        {
                            dtpEntrada.SelectedDate = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Obtém a caixa de texto que disparou o evento
                var textBox = sender as TextBox;

                // Localiza o DatePicker que contém esta caixa de texto
                var parentDatePicker = FindAncestor<DatePicker>(textBox);

                // Verifica se o DatePicker existe e se o seu valor está vazio
                if (parentDatePicker != null && parentDatePicker.SelectedDate == null)
                {
                    // An unparseable entry with no selected date is wiped instead of left showing.
                    textBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Any key in a picker's text box marks it as typed, for PART_TextBox_LostFocus_entrada.
        /// </summary>
        private void PART_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            digitado = true;
        }

        /// <summary>
        /// Changes the condominium the search control searches within, reruns its lowercased search
        /// and shows the results, then reloads the list unless IsLoading.
        /// </summary>
        private void cbCondominio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int? selected = Combo.GetNewSelectedValue(e.AddedItems);
            // A selected value of 0 is treated as no condominium filter.
            if (selected == 0)
            {
                selected = null;
            }
            // Only the search control gets this value; condominioSelecionado is set through
            // GetRetornoControleBusca.
            tbPesquisa.CondominioIdFiltro = selected;
            tbPesquisa.CarregarBusca(tbPesquisa.txtSearch.Text.ToLower(), false);
            tbPesquisa.ExibirResultados();

            if (!IsLoading)
            {
                CarregarControleAcesso(true);
            }
        }

        private void btPesquisarFacial_Click(object sender, RoutedEventArgs e)
        {
            AbrirJanelaPesquisaFacial();
        }

        /// <summary>
        /// Opens facial search as a modal dialog owned by the main window; focus returns to the
        /// name field after it closes.
        /// </summary>
        public void AbrirJanelaPesquisaFacial()
        {
            GlobalVariables.MainWindow.pesquisaFacial = new PesquisaFacial();
            GlobalVariables.MainWindow.pesquisaFacial.Owner = Application.Current.MainWindow;
            GlobalVariables.MainWindow.pesquisaFacial.ShowDialog();
            DefinirFoco();
        }

        private void cbDentroCond_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoading)
            {
                CarregarControleAcesso(true);
            }
        }
    }
}
