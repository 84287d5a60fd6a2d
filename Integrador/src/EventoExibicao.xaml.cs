/*
 * Shows a filtered, paged list of events read through EventoRepository. Filter changes, search
 * clicks and paging all end in CarregarEventos. It reads the control values on the UI thread and
 * queries the database in a background task. It then marshals the page back with
 * Dispatcher.Invoke, where a version counter drops results from superseded loads. Text filters are
 * debounced by a timer. The block, module and receptor combos each refill and enable their
 * dependent combo before reloading. The _inicializando flag keeps selection handlers from
 * reloading while the constructor fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using Integrador.Properties;
using Integrador.Utility;
using Integrador.View.Control;
using MiveMex.DB.Repository;
using MiveMexLibrary;
using System.Threading.Tasks;
using static MiveMex.DB.Repository.EventoRepository;

namespace Integrador
{
    /// <summary>
    /// Interaction logic for EventoExibicao.xaml
    /// </summary>
    public partial class EventoExibicao : UserControl, INavigationAware
    {
        /// <summary>
        /// Rows of the most recently applied page, bound to lvEventos.
        /// </summary>
        private List<EventoConsulta> listaEventos;
        /// <summary>
        /// Debounce timer for the text filters. A System.Timers.Timer raises Elapsed on a pool
        /// thread, so OnTimedEvent must marshal to the UI thread.
        /// </summary>
        private Timer timerBusca = new Timer() { Interval = 100 };
        /// <summary>
        /// Zero-based page index. Its rows start at paginaAtual * PAGINA_TAMANHO.
        /// </summary>
        private int paginaAtual = 0;
        /// <summary>
        /// Total matching rows reported by the last applied load. PaginacaoAvancar uses it to stop
        /// at the last page.
        /// </summary>
        private int totalRegistros = 0;
        private const int PAGINA_TAMANHO = 30;
        /// <summary>
        /// Set by PART_TextBox_KeyDown and cleared by PART_TextBox_LostFocus_entrada, so the
        /// start-date text is only re-parsed after a key was pressed.
        /// </summary>
        private bool digitado = false;
        /// <summary>
        /// Incremented by every CarregarEventos call. A result is applied only if its captured
        /// number still equals this field. Example: loads numbered 5 and 6 overlap and 5 finishes
        /// last; 5 != 6, so it is discarded.
        /// </summary>
        private int versaoCarga = 0;

        private class EventoRow
        {
            public int IdLocal { get; set; }
            public string TipoNome { get; set; }
            public string Serial { get; set; }
            public string MoradorNome { get; set; }
            public string Unidade { get; set; }
            public int? UnidadeId { get; set; }
            public string ModuloNome { get; set; }
            public string ReceptorNome { get; set; }
            public string SaidaNome { get; set; }
            public int TipoPessoa { get; set; }
            public string TipoPessoaNome { get; set; }
            public DateTime Data { get; set; }

            private string foto;
        }

        /// <summary>
        /// True only during the constructor, so selection handlers raised while filling the combos
        /// skip their reload and one explicit load runs instead.
        /// </summary>
        private bool _inicializando = false;
        public EventoExibicao()
        {
            _inicializando = true;

            InitializeComponent();
            timerBusca.Elapsed += OnTimedEvent;

            //DATAS PADRÕES
            dtpInicio.SelectedDate = DateTime.Today;
            // One tick before tomorrow, so the default range covers all of today, from 00:00:00 to
            // 23:59:59.9999999.
            dtpFim.SelectedDate = DateTime.Today.AddDays(1).AddTicks(-1);

            // Combos are filled before the first load because CarregarEventos reads their
            // SelectedValue.
            Carregar();
            CarregarEventos();

            _inicializando = false;
        }

        public void OnNavigatedFrom()
        {
            // Stops a pending debounce so it cannot start a load after navigating away.
            timerBusca.Stop();
        }

        public void OnNavigatedTo()
        {

        }

        public void Carregar()
        {
            Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO);
            Combo.CarregarModulos(ref cbModulo);
            CarregarComboTipoDispositivos();
            CarregarDados();
        }

        public void CarregarDados()
        {
            tbBloco.Text = GlobalVariables.BlocoNome;
            tbUnidade.Text = GlobalVariables.UnidadeNome;

            if (lvEventos.View is GridView gridView)
            {
                // Guards the index. The header of the second column shows the unit label name.
                if (gridView.Columns.Count > 1)
                {
                    gridView.Columns[1].Header = GlobalVariables.UnidadeNome;
                }
            }
        }
        /// <summary>
        /// Captures every filter value first, because the task below must not touch WPF controls.
        /// The inicializacao parameter is not read here.
        /// </summary>
        public void CarregarEventos(bool inicializacao = false, bool reiniciarPaginacao = true)
        {
            //Parâmetros
            string nomeDocumento = tbNomeDocumento.Text;
            string numeroCartao = tbNumCartao.Text;
            object comboBlocoValue = cbBloco.SelectedValue;
            object comboUnidadeValue = cbUnidade.SelectedValue;
            object comboReceptorValue = cbReceptor.SelectedValue;
            object comboSaidaValue = cbSaida.SelectedValue;
            object comboModuloValue = cbModulo.SelectedValue;
            object comboTipoDispValue = cbTipoDispositivo.SelectedValue;
            object dtInicioDate = dtpInicio.SelectedDate;
            object dtFimDate = dtpFim.SelectedDate;

            if (reiniciarPaginacao)
            {
                // A new filter search restarts from the first page. The paging methods pass false
                // to keep the page they just set.
                this.paginaAtual = 0;
            }

            int pagina = this.paginaAtual;
            int versao = ++versaoCarga;

            // Only the values captured above are read inside this task, because WPF controls may
            // only be touched on the UI thread. The page index is captured as well, so each load
            // keeps the page it was queued for.
            Task.Factory.StartNew(() =>
            {

                using (var dbContext = new MiveMex.DB.IntegradorDbContext())
                {
                    // Asks for PAGINA_TAMANHO rows after skipping pagina * PAGINA_TAMANHO; for
                    // example, page 2 skips 60 and takes 30. Each selected value must parse as an
                    // int. A parse failure faults the task and reaches the OnlyOnFaulted
                    // continuation. The blank device-type entry passes -1, not null.
                    var result = new EventoRepository(dbContext).GetEventos(

                            pagina * PAGINA_TAMANHO, PAGINA_TAMANHO, nomeDocumento, numeroCartao,
                            comboBlocoValue != null ? int.Parse(comboBlocoValue.ToString()) : (int?)null,
                            comboUnidadeValue != null ? int.Parse(comboUnidadeValue.ToString()) : (int?)null,
                            comboReceptorValue != null ? int.Parse(comboReceptorValue.ToString()) : (int?)null,
                            comboSaidaValue != null ? int.Parse(comboSaidaValue.ToString()) : (int?)null,
                            comboModuloValue != null ? int.Parse(comboModuloValue.ToString()) : (int?)null,
                            comboTipoDispValue != null ? int.Parse(comboTipoDispValue.ToString()) : (int?)null,
                            (DateTime?)dtInicioDate, (DateTime?)dtFimDate,
                            GlobalVariables.Modulos,
                            true, // paginar no database
                            null, // IdEventoAntes
                            null, // IdEventoDepois
                            null // MaxRecords
                        );

                    // Invoke blocks the worker until the UI thread has applied or discarded the
                    // result.
                    Dispatcher.Invoke(() =>
                    {
                        // A newer load was queued after this one, so this result is stale.
                        if (versao != versaoCarga)
                            return;

                        listaEventos = result.listaEventos;

                        totalRegistros = result.totalRegistros;

                        lvEventos.ItemsSource = listaEventos;

                        // Shows the zero-based offset range and the total. Example: page 3 of 95
                        // rows with 5 rows gives "90 - 95 de 95"; page 0 gives "0 - 30 de 95".
                        tbPagina.Text = (pagina * PAGINA_TAMANHO).ToString() + " - " + (pagina * PAGINA_TAMANHO + listaEventos.Count).ToString() + " de " + result.totalRegistros.ToString();

                    });
                }

                // Runs even when the result was discarded, so the empty state always matches what
                // the list currently shows.
                Dispatcher.Invoke(() =>
                {
                    if (!lvEventos.HasItems)
                    {
                        emptyState.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        emptyState.Visibility = Visibility.Hidden;
                    }
                });


            }).ContinueWith(t => Dispatcher.Invoke(() => MessageBox.Show(t.Exception.GetBaseException().Message)), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Item1 is the display text and Item2 is the value string that CarregarEventos passes
        /// through int.Parse.
        /// </summary>
        public void CarregarComboTipoDispositivos()
        {
            var lista = new List<Tuple<string, string>>();
            // Blank first entry. Selecting it yields -1 as the device-type filter.
            lista.Add(new Tuple<string, string>("", "-1"));

            lista.Add(new Tuple<string, string>("Botoeira", "0"));
            lista.Add(new Tuple<string, string>("Controle TX", "1"));
            lista.Add(new Tuple<string, string>("Cartão", "3"));
            lista.Add(new Tuple<string, string>("Biometria", "5"));
            lista.Add(new Tuple<string, string>("Tag passivo", "6"));
            lista.Add(new Tuple<string, string>("Senha", "7"));
            lista.Add(new Tuple<string, string>("QR Code", "8"));
            lista.Add(new Tuple<string, string>("Placa", "9"));
            lista.Add(new Tuple<string, string>("Facial", "11"));
            lista.Add(new Tuple<string, string>("Não identificado", "99"));

            cbTipoDispositivo.ItemsSource = lista;
            cbTipoDispositivo.DisplayMemberPath = "Item1";
            cbTipoDispositivo.SelectedValuePath = "Item2";
        }

        /// <summary>
        /// Disables the timer first, because AutoReset would otherwise fire again every 100 ms. The
        /// load then runs on the UI thread, since it reads controls.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            this.timerBusca.Enabled = false;

            Dispatcher.Invoke(() =>
            {
                CarregarEventos();
            });

        }

        private void LvEventos_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (sender as ListView);
            AjustarTamanhoList(ref listView);
        }

        private void LvEventos_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var listView = (sender as ListView);
            AjustarTamanhoList(ref listView);
        }

        /// <summary>
        /// Splits the width left after the vertical scroll bar across the first six columns by
        /// fixed fractions that sum to 1.0. Example: 1017 px with a 17 px bar gives widths of 200,
        /// 150, 150, 200, 100 and 200. Any further columns are left unchanged.
        /// </summary>
        public void AjustarTamanhoList(ref ListView listView)
        {
            if (listView == null)
                return;

            var gridView = (listView.View as GridView);
            if (gridView == null || gridView.Columns.Count < 6)
                return;

            double x = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            // ActualWidth is 0 before layout, and negative widths are rejected by WPF.
            if (x <= 0)
                return;
            gridView.Columns[0].Width = x * (0.20);
            gridView.Columns[1].Width = x * (0.15);
            gridView.Columns[2].Width = x * (0.15);
            gridView.Columns[3].Width = x * (0.20);
            gridView.Columns[4].Width = x * (0.10);
            gridView.Columns[5].Width = x * (0.20);
        }


        private void BtPaginacaoVoltar_Click(object sender, RoutedEventArgs e)
        {
            PaginacaoVoltar();
        }

        private void BtPaginacaoAvancar_Click(object sender, RoutedEventArgs e)
        {
            PaginacaoAvancar();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Toggling Enabled restarts the 100 ms countdown, so a load runs only once typing pauses.
        /// </summary>
        private void TbNomeDocumento_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.timerBusca.Enabled = false;

            this.timerBusca.Enabled = true;
        }

        private void BtLimpar_Click(object sender, RoutedEventArgs e)
        {
            Limpar();
        }

        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarEventos();
        }

        /// <summary>
        /// Reloads on every change, without the _inicializando check the other combo handlers use.
        /// </summary>
        private void CbTipoVisitante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CarregarEventos();
        }

        /// <summary>
        /// Same debounce restart as the name/document box.
        /// </summary>
        private void TbNumCartao_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.timerBusca.Enabled = false;

            this.timerBusca.Enabled = true;
        }

        /// <summary>
        /// Index 0 disables the unit combo and other indexes enable it. Index -1, as set by Limpar,
        /// leaves its state alone. The unit list is then refilled for the selected block, or for 0
        /// when nothing is selected.
        /// </summary>
        private void CbBloco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbBloco.SelectedIndex != -1)
            {
                if (cbBloco.SelectedIndex == 0)
                {
                    cbUnidade.IsEnabled = false;
                    cbUnidade.Style = (Style)this.FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbUnidade.IsEnabled = true;
                    cbUnidade.Style = (Style)this.FindResource("cbStyle");
                }
            }

            Combo.CarregarUnidades(int.Parse(cbBloco.SelectedValue?.ToString() ?? "0"), ref cbUnidade);
            if (_inicializando)
                return;

            CarregarEventos();
        }

        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_inicializando)
                return;

            CarregarEventos();
        }

        /// <summary>
        /// Resets filters and dates without loading directly. Each combo whose selection actually
        /// changes raises its own handler, which calls CarregarEventos, and the text resets restart
        /// the timer. versaoCarga ensures only the last of these loads is shown. The dependent
        /// combos are disabled first. The later index -1 changes do not re-enable them, because the
        /// handlers ignore index -1.
        /// </summary>
        public void Limpar()
        {
            cbReceptor.IsEnabled = false;
            cbReceptor.Style = (Style)this.FindResource("cbStyleDesabilitado");

            cbSaida.IsEnabled = false;
            cbSaida.Style = (Style)this.FindResource("cbStyleDesabilitado");

            cbUnidade.IsEnabled = false;
            cbUnidade.Style = (Style)this.FindResource("cbStyleDesabilitado");

            tbNomeDocumento.Text = "";
            tbNumCartao.Text = "";
            cbBloco.SelectedIndex = -1;
            cbUnidade.SelectedIndex = -1;
            cbModulo.SelectedIndex = -1;
            cbReceptor.SelectedIndex = -1;
            cbSaida.SelectedIndex = -1;
            cbTipoDispositivo.SelectedIndex = -1;
            dtpInicio.SelectedDate = DateTime.Today;
            dtpFim.SelectedDate = DateTime.Today.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// The last page index is totalRegistros / PAGINA_TAMANHO, or one less when the total
        /// divides evenly. Example: 95 rows stop at page 3 (3 &gt;= 3). 90 rows stop at page 2 (2
        /// == 3 - 1 and 90 % 30 == 0). 0 rows never advance. totalRegistros comes from the last
        /// applied load.
        /// </summary>
        private void PaginacaoAvancar()
        {
            if (this.paginaAtual >= totalRegistros / PAGINA_TAMANHO
                || (this.paginaAtual == totalRegistros / PAGINA_TAMANHO - 1) && (totalRegistros % PAGINA_TAMANHO == 0)) {
                return;
            }
            this.paginaAtual += 1;
            // Passing false keeps the page just set instead of resetting it to 0.
            this.CarregarEventos(false, false);
        }

        private void PaginacaoVoltar()
        {
            // Page 0 is the first page. Going back from it does nothing.
            if (this.paginaAtual <= 0) {
                return;
            }
            this.paginaAtual -= 1;
            this.CarregarEventos(false, false);
        }

        private void PaginacaoCarregarRegistrosPaginaAtual()
        {
            var eventosPaginaAtual = listaEventos.Skip(this.paginaAtual * PAGINA_TAMANHO).Take(PAGINA_TAMANHO).ToList();

            lvEventos.ItemsSource = eventosPaginaAtual;

            tbPagina.Text = (this.paginaAtual * PAGINA_TAMANHO).ToString() + " - " + (this.paginaAtual * PAGINA_TAMANHO + eventosPaginaAtual.Count()).ToString() + " de " + totalRegistros.ToString();
        }

        /// <summary>
        /// Same cascade as the block combo: the receptor list is refilled for the selected module
        /// (0 when none is selected), then enabled unless index 0 is chosen.
        /// </summary>
        private void CbModulo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Combo.CarregarReceptores(ref cbReceptor, int.Parse(cbModulo.SelectedValue?.ToString() ?? "0"));

            if (cbModulo.SelectedIndex != -1)
            {
                if (cbModulo.SelectedIndex == 0)
                {
                    cbReceptor.IsEnabled = false;
                    cbReceptor.Style = (Style)this.FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbReceptor.IsEnabled = true;
                    cbReceptor.Style = (Style)this.FindResource("cbStyle");
                }
            }

            if (_inicializando)
                return;

            CarregarEventos();
        }

        private void CbReceptor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refills the output combo for the selected receptor and enables it unless index 0 is
            // chosen.
            Combo.CarregarReceptorSaidas(ref cbSaida, int.Parse(cbReceptor.SelectedValue?.ToString() ?? "0"));

            if (cbReceptor.SelectedIndex != -1)
            {
                if (cbReceptor.SelectedIndex == 0)
                {
                    cbSaida.IsEnabled = false;
                    cbSaida.Style = (Style)this.FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbSaida.IsEnabled = true;
                    cbSaida.Style = (Style)this.FindResource("cbStyle");
                }
            }

            if (_inicializando)
                return;

            CarregarEventos();
        }

        private void CbSaida_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_inicializando)
                return;

            CarregarEventos();
        }

        /// <summary>
        /// Parses the typed end date on lost focus. "5" becomes day 5 of the current month. "5/3"
        /// becomes 5 March of this year. Anything else goes to DateTime.TryParse with the current
        /// culture, and failure clears the picker. Parsed dates are at midnight, unlike the default
        /// end-of-day value.
        /// </summary>
        private void PART_TextBox_LostFocus_saida(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                string valor = textBox.Text;
                DateTime hoje = DateTime.Now;

                string[] partes = valor.Split('/');
                try
                {
                    if (partes.Length == 1 && int.TryParse(partes[0], out int dia))
                    {
                        // Formato: dia
                        dtpFim.SelectedDate = new DateTime(hoje.Year, hoje.Month, dia);
                    }
                    else if (partes.Length == 2 && int.TryParse(partes[0], out dia) && int.TryParse(partes[1], out int mes))
                    {
                        // Formato: dia/mês
                        dtpFim.SelectedDate = new DateTime(hoje.Year, mes, dia);
                    }
                    else if (DateTime.TryParse(valor, out DateTime dataCompleta))
                    {
                        // Formato: dd/mm/yyyy
                        if (dataCompleta != dtpFim.SelectedDate?.Date)
                            dtpFim.SelectedDate = dataCompleta;
                    }
                    else
                    {
                        // Caso inválido, limpa o DatePicker
                        dtpFim.SelectedDate = null;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Thrown by the DateTime constructor for a day or month out of range, for
                    // example day 31 in a 30-day month.
                    dtpFim.SelectedDate = null;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from current, inclusive, and returns the first T found. Returns
        /// null when the root is passed without a match.
        /// </summary>
        private T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                    return (T)current;

                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Same parsing rules as the end-date handler, applied to dtpInicio, but only when a key
        /// was pressed since the last parse.
        /// </summary>
        private void PART_TextBox_LostFocus_entrada(object sender, RoutedEventArgs e)
        {
            try
            {
                if (digitado == true)
                {
                    digitado = false;

                    if (sender is TextBox textBox)
                    {
                        string valor = textBox.Text;
                        DateTime hoje = DateTime.Now;

                        string[] partes = valor.Split('/');
                        if (partes.Length == 1 && int.TryParse(partes[0], out int dia))
                        {
                            dtpInicio.SelectedDate = new DateTime(hoje.Year, hoje.Month, dia);
                        }
                        else if (partes.Length == 2 && int.TryParse(partes[0], out dia) && int.TryParse(partes[1], out int mes))
                        {
                            dtpInicio.SelectedDate = new DateTime(hoje.Year, mes, dia);
                        }
                        else if (DateTime.TryParse(valor, out DateTime dataCompleta))
                        {
                            dtpInicio.SelectedDate = dataCompleta;
                        }
                        else
                        {
                            dtpInicio.SelectedDate = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or range error clears the text only when the enclosing DatePicker has
                // no selected date, so the box does not keep invalid text.
                var txtBox = sender as TextBox;

                var datePicker = FindAncestor<DatePicker>(txtBox);
                if (datePicker != null)
                {
                    if (datePicker.SelectedDate == null)
                    {
                        txtBox.Text = string.Empty;
                    }
                }
            }
        }

        private void PART_TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marks that the user typed, so the next start-date lost-focus event re-parses the
            // text.
            digitado = true;
        }

        private void CbTipoDispositivo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_inicializando)
                return;

            CarregarEventos();
        }

    }
}
