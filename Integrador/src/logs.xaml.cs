/*
 * Shows integration log entries in a filterable WPF list and lets the user copy or export them.
 * Search controls feed one query: the parameterless CarregarGrid reads the type and date pickers,
 * and the overload adds equipment type, IP, port, description and row-limit filters before loading
 * the newest matching rows into listaLog. listaLog is the grid's source and is also what
 * ExportarCsv_Click writes out, so exports always match the last search rather than the current
 * field values. setBuscaDefault must run before the first load so that the initial query covers
 * only today with a limit of 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using bdIntegrador = MiveMex.DB.Model;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using Integrador.Controller;
using Integrador.Utility;

namespace Integrador
{
    /// <summary>
    /// Interaction logic for logs.xaml
    /// </summary>
    public partial class Logs : UserControl
    {
        /// <summary>
        /// Rows from the last search, numbered in display order; replaced wholesale on each load
        /// and read by the CSV export.
        /// </summary>
        SortableBindingList<LogRow> listaLog;
        public Logs()
        {
            // Defaults are set before the first grid load, so the opening view is today's logs,
            // newest first, up to 1000 rows.
            InitializeComponent();
            setBuscaDefault();
            CarregarComboModuloTipo();
            CarregarLogTipo();
            CarregarGrid();
        }
        /// <summary>
        /// Lists the module types of active modules that have a type, labelled by enum name with
        /// underscores turned into spaces, after a -1 entry that means "any".
        /// </summary>
        private void CarregarComboModuloTipo()
        {
            using (var context = new IntegradorDbContext())
            {
                var lista = new List<Tuple<int, string>>
                {
                    new Tuple<int, string>(-1, "")
                };
                lista.AddRange(
                    context.Modulo.Where(x => x.ativo && x.modulo_tipo_id.HasValue).ToList()
                        .Select(x => new Tuple<int, string>(x.modulo_tipo_id.Value, ((ModuloTipo) x.modulo_tipo_id)
                            .ToString().Replace("_", " ").PrimeiraEmMaiusculo())).ToList());
                cbEquipamentoTipo.SelectedValuePath = "Item1";
                cbEquipamentoTipo.DisplayMemberPath = "Item2";
                cbEquipamentoTipo.ItemsSource = lista;
            }
        }
        /// <summary>
        /// Fixed log-type choices; -1 is the blank "any" entry that CarregarGrid ignores.
        /// </summary>
        private void CarregarLogTipo()
        {
            var lista = new List<Tuple<int, string>>
            {
                new Tuple<int, string>(-1, ""),
                new Tuple<int, string>((int)LogTipo.error, "Erro"),
                new Tuple<int, string>((int)LogTipo.exception, "Exceção"),
                new Tuple<int, string>((int)LogTipo.information, "Informação"),
                new Tuple<int, string>((int)LogTipo.success, "Sucesso")
            };
            cbTipo.SelectedValuePath = "Item1";
            cbTipo.DisplayMemberPath = "Item2";
            cbTipo.ItemsSource = lista;
        }
        public void CarregarGrid()
        {
            // The equipment-type combo is rebuilt from the database on every search, so newly
            // activated modules appear without reopening the screen.
            CarregarComboModuloTipo();
            #region Carregar filtros com os valores dos objetos da tela
            LogTipo? tipo = null;
            DateTime? dataInicial = null;
            DateTime? dataFinal = null;
            int tmpTipo;
            // A null selection or the -1 entry leaves tipo null, so no type filter is applied.
            if (cbTipo.SelectedValue != null && int.TryParse(cbTipo.SelectedValue.ToString(), out tmpTipo))
            {
                if (tmpTipo > -1)
                    tipo = (LogTipo)tmpTipo;
            }

            DateTime dtTemp;
            // A null SelectedDate concatenates to text that does not parse, leaving that bound
            // null and unfiltered.
            if (DateTime.TryParse(dtpInicial.SelectedDate + "", out dtTemp))
            {
                dataInicial = dtTemp;
            }
            if (DateTime.TryParse(dtpFinal.SelectedDate + "", out dtTemp))
            {
                dataFinal = dtTemp;
            }
            #endregion
            CarregarGrid(tipo, dataInicial, dataFinal);
        }
        /// <summary>
        /// Carregar grid
        /// </summary>
        /// <param name="tipo">Tipo do log</param>
        /// <param name="dataInicial">Data inicial do período</param>
        /// <param name="dataFinal">Data final do período</param>
        public void CarregarGrid(LogTipo? tipo, DateTime? dataInicial, DateTime? dataFinal)
        {
            // Filters are chained onto an IQueryable, so they reach the database as one query when
            // ToList runs.
            using (var context = new IntegradorDbContext())
            {
                var lista = context.Log.AsQueryable();

                #region Filtros Like
                // The -1 placeholder, or a selection that does not parse, skips this filter.
                if (int.TryParse(cbEquipamentoTipo.SelectedValue?.ToString(), out var equipamentoTipo) && equipamentoTipo > -1)
                    lista = lista.Where(x => x.modulo_tipo_id == equipamentoTipo);
                // The emptiness test uses the lowercased text, but Contains matches the text as
                // typed.
                if (!string.IsNullOrWhiteSpace(tbPesquisa.txtSearch.Text.ToLower()))
                    lista = lista.Where(x => x.ip.Contains(tbPesquisa.txtSearch.Text));
                // Port must match exactly, as text.
                if (!string.IsNullOrWhiteSpace(tbPorta.Text))
                    lista = lista.Where(x => x.porta == (tbPorta.Text));
                #endregion

                #region Filtros Exato 
                if (tipo != null)
                    lista = lista.Where(x => x.log_tipo == (int)tipo);
                #endregion

                #region Filtros Recusivo com ( LIKE )
                if (!string.IsNullOrWhiteSpace(tbDescricao.Text))
                {
                    // Both the stored description and the typed text are lowercased before the
                    // expression built by Predicate.BuildLikeExpression compares them.
                    lista = lista.Where(Predicate.BuildLikeExpression<bdIntegrador.Log>(x => x.descricao.ToLower(), tbDescricao.Text.ToLower()));
                }
                #endregion

                #region Filtros Data
                if (dataInicial != null)
                {
                    // The start bound is moved back to midnight, so a start date always includes
                    // that whole day. For example, 14:30 on a day becomes 00:00 of that day.
                    dataInicial = new DateTime(dataInicial.Value.Year, dataInicial.Value.Month,
                        dataInicial.Value.Day, 0, 0, 0);
                    lista = lista.Where(x => x.data >= dataInicial.Value);
                }
                if (dataFinal != null)
                {
                    // The end bound is used with its time, so the 23:59:59 from setBuscaDefault
                    // keeps the whole last day, while a time of 00:00 would cut it off.
                    lista = lista.Where(x => x.data <= dataFinal.Value);
                }
                #endregion

                var limite = 1000;
                if (!string.IsNullOrWhiteSpace(tbCarregarUltimos.Text))
                {
                    // If the text is not a number, the default limite is kept; a negative number
                    // yields no rows.
                    if (int.TryParse(tbCarregarUltimos.Text, out var tmpLimite))
                        limite = tmpLimite;
                }

                // The projection, ordering and Take run in the database. The log type leaves the
                // query as its number in text form and is turned into an enum name after ToList,
                // where int.Parse and the enum cast run in memory.
                var linhasLog = lista.Select(x => new LogRow
                {
                    Id_local = x.id_local,
                    Modulo_tipo = x.modulo_tipo == null ? null : x.modulo_tipo.nome,
                    Ip = x.ip,
                    Porta = x.porta,
                    Status = x.status == null ? null : x.status.ToString(),
                    Log_tipo = x.log_tipo.ToString(),
                    Descricao = x.descricao,
                    Data = x.data
                })
                    .OrderByDescending(x => x.Data)
                    .Take(limite).ToList()
                    .Select(x =>
                    {
                        x.Log_tipo = ((LogTipo)int.Parse(x.Log_tipo)).ToString();
                        return x;
                    })
                    .ToList();
                // Linha numbers rows from 1 in newest-first order. Sorting the list later keeps
                // each row's number.
                listaLog = new SortableBindingList<LogRow>();
                var linha = 1;
                foreach (var l in linhasLog)
                {
                    l.Linha = linha++;
                    listaLog.Add(l);
                }
                lvLogs.ItemsSource = listaLog;
                System.Console.WriteLine("ItemsSource count: " + listaLog.Count);
                System.Console.WriteLine("ListView.Items.Count: " + lvLogs.Items.Count);
            }
        }
        /// <summary>
        /// Ação no duplo clique da linha do grid.
        /// </summary>
        private void HandleDoubleClick(System.Object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Resets every filter to its "no filter" state plus today's full date range and a limit of
        /// 1000. Clearing does not reload the grid; the next search does.
        /// </summary>
        private void setBuscaDefault()
        {
            cbEquipamentoTipo.SelectedValue = -1;
            tbPesquisa.LimparBuscaEventoInvocado();
            tbPorta.Text = "";
            cbTipo.SelectedValue = -1;
            tbDescricao.Text = "";
            dtpInicial.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            dtpFinal.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            tbCarregarUltimos.Text = "1000";
        }
        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarGrid();
        }
        /// <summary>
        /// With either Ctrl key held, C copies each selected row's ToString text followed by a
        /// blank line.
        /// </summary>
        private void LvLogs_KeyDown(object sender, KeyEventArgs e)
        {
            // Check for CTRL + C key-combination.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.C)
                {
                    // Copy selected cells to clipboard.
                    StringBuilder clipboardString = new StringBuilder();
                    // Iterate all selected items.
                    foreach (LogRow item in (sender as ListView).SelectedItems)
                    {
                        // Add Details to string.
                        clipboardString.AppendLine(item.ToString() + System.Environment.NewLine);
                    }
                    // Add to clipboard.
                    Clipboard.SetDataObject(clipboardString.ToString());
                }
            }
        }
        /// <summary>
        /// Sizes one column from the list width with a capped exponential: width =
        /// min(1.05^((ActualWidth − scrollbar + 580) × 0.077), 750). For example, if ActualWidth
        /// minus the scrollbar is 420, the working width is 1000, giving 1.05^77 ≈ 42.8. The result
        /// reaches the 750 cap once the working width is roughly 1760.
        /// </summary>
        private void LvLogs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var gridView = listView.View as GridView;
            var workingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            workingWidth += 580;

            // Escalonar rapidamente
            double escala = 0.077;
            // A negative working width returns early and leaves the column as it is.
            if (workingWidth < 0)
                return;

            gridView.Columns[5].Width = Math.Min(Math.Pow(1.05, workingWidth * escala), 750);
        }
        /// <summary>
        /// Opens the button's own context menu just below it on a normal click, instead of needing
        /// a right click.
        /// </summary>
        private void BtAcoesRelatorio_Click(object sender, RoutedEventArgs e)
        {
            var config = sender as Button;
            if (config?.ContextMenu != null)
            {
                config.ContextMenu.PlacementTarget = config;
                config.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                config.ContextMenu.IsOpen = true;
            }
        }
        private void ExportarCsv_Click(object sender, RoutedEventArgs e)
        {
            // With nothing loaded, the user gets a notice and no file is written.
            if (listaLog == null || !listaLog.Any())
            {
                MessageBoxPersonalizada.Show(Application.Current?.MainWindow, "Não há registros para exportar.", "Exportação", "info", "OK", null);
                return;
            }

            // Only the listed fields are exported, in this order, with dates as dd/MM/yyyy
            // HH:mm:ss. Values come through the LogRow getters, so they carry their capitalized
            // form.
            RelattorioController.ExportListToCsv(listaLog
                .Select(x => new
                {
                    ModuloTipo = x.Modulo_tipo,
                    Ip = x.Ip,
                    Porta = x.Porta,
                    Tipo = x.Log_tipo,
                    Data = x.Data.ToString("dd/MM/yyyy HH:mm:ss"),
                    Descricao = x.Descricao
                }).ToList(), "logs.csv");
        }
        private void BtLimpar_Click(object sender, RoutedEventArgs e)
        {
            setBuscaDefault();
        }
        private void GetRetornoControleBusca(ControleBusca.ItenBusca itemSelecionado)
        {
        }
        /// <summary>
        /// Display row for one log entry. Module type, status and log type are stored raw and
        /// passed through FirstCharToUpper when read, so the grid, clipboard and CSV all see the
        /// converted text.
        /// </summary>
        class LogRow
        {
            public int Id_local { get; set; }         
            public int Linha { get; set; }
            private string modulo_tipo;
            public string Modulo_tipo
            {
                get { return modulo_tipo?.ToString().FirstCharToUpper(); }
                set { modulo_tipo = value; } 
            }
            public string Ip { get; set; }
            public string Porta { get; set; }
            private string status;
            public string Status
            {
                get { return status?.ToString().FirstCharToUpper(); }
                set { status = value; }
            }
            private string log_tipo;
            public string Log_tipo
            {
                get { return log_tipo?.ToString().FirstCharToUpper(); }
                set { log_tipo = value; }
            }
            public string Descricao { get; set; }
            public DateTime Data { get; set; }

            public override string ToString()
            {
                // Fields are joined with six spaces; this is the text the Ctrl+C handler puts on
                // the clipboard.
                return Modulo_tipo + "      " + Ip + "      " + Porta + "      " + Log_tipo + "      " + Descricao + "      " + Data.ToString("G");
            }
        }

    }
}
