/*
 * Provides a search box whose text, after a 200 ms pause in typing, is matched against the
 * database tables that the host enables through the Carregar* flags, and shows up to 30 rows per
 * kind of record in a popup list. TxtSearch_TextChanged restarts the timer, the timer's thread
 * passes the text to CarregarBusca through the Dispatcher, and CarregarBusca resets the list, the
 * empty-state panel and selectedIndex. A pick by click or Enter goes through LvClique, which
 * raises RetornoSelection at once or, when SubmeterResultado is set, keeps the row until the send
 * button is pressed. Clearing the box raises RetornoSelection with null, and mouse capture on the
 * control lets a click outside hide the popup.
 */
using MiveMex;
using MiveMex.DB;
using MiveMex.Enumeration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para Controle.xam
    /// </summary>
    public partial class ControleBusca : UserControl
    {

        public delegate void LimparBuscaControleBusca();

        public event RetornoSelection RetornoSelection;

        /// <summary>
        /// Set to true only while HandleClickOutsideOfControl releases the mouse capture, so
        /// TxtSearch_LostMouseCapture does not take the capture back during that release.
        /// </summary>
        private bool buscaEscondida = false;
        /// <summary>
        /// Holds the picked row only when SubmeterResultado is true; btIconSend_Click hands it to
        /// RetornoSelection later.
        /// </summary>
        private ItenBusca itemSelecionado = null;

        public bool CarregarModulo { get; set; }
        public bool CarregarClientes { get; set; }

        public bool CarregarCondominio { get; set; }
        public bool CarregarMorador { get; set; }
        public bool CarregarVisitante { get; set; }
        /// <summary>
        /// When true, the visitor query keeps only rows whose dentro_condominio is true.
        /// </summary>
        public bool SomentesVisitantesComAcesso { get; set; } = false;
        public bool CarregarUnidade { get; set; }
        public bool CarregarArea { get; set; }
        /// <summary>
        /// Read once in UserControl_Loaded, and again in CarregarBusca, where it keeps the
        /// empty-state panel visible for an empty text.
        /// </summary>
        public bool AbrirLvEmptyState { get; set; }
        /// <summary>
        /// When true, a pick is held in itemSelecionado instead of being raised, and the clear
        /// button is never shown or hidden by typing.
        /// </summary>
        public bool SubmeterResultado { get; set; }
        public bool FocarNoCampoTexto { get; set; } = false;

        /// <summary>
        /// Set only through SetBuscaPorUnidade; while it has a value, CarregarBusca ignores the
        /// Carregar* flags and the filter chip and searches only residents and authorizations of
        /// this unit.
        /// </summary>
        private int? UnidadeIdBusca { get; set; }
        /// <summary>
        /// Applied to the unit and resident queries through the block's condominio_id;
        /// condominiums, areas, visitors, authorizations, modules and clients ignore it.
        /// </summary>
        public int? CondominioIdFiltro { get; set; }
        public bool ExibeTipoNaSelecao { get; set; } = false;
        /// <summary>
        /// Only decides whether ExibirResultados shows the filter chips in ScrollFiltro.
        /// </summary>
        public bool FiltroAtivo { get; set; } = false;
        public event Action<FiltroBusca> FiltroSelecionado;


        /// <summary>
        /// The default of positive infinity sets no limit, and WPF does not call the change
        /// callback for a default value, so lvResultados keeps its own MaxHeight until the host
        /// sets this property.
        /// </summary>
        public static readonly DependencyProperty MaxListViewHeightProperty =
            DependencyProperty.Register(
                "MaxListViewHeight",
                typeof(double),
                typeof(ControleBusca),
                new PropertyMetadata(double.PositiveInfinity, OnMaxListViewHeightChanged));

        public double MaxListViewHeight
        {
            get { return (double)GetValue(MaxListViewHeightProperty); }
            set { SetValue(MaxListViewHeightProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the value changes, so the default "Pesquisar" is never
        /// pushed into the template by this code.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(
                "PlaceholderText",
                typeof(string),
                typeof(ControleBusca),
                new PropertyMetadata("Pesquisar", OnPlaceholderTextChanged));

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public static readonly DependencyProperty EmptyStateTextProperty =
            DependencyProperty.Register(
                "EmptyStateText",
                typeof(string),
                typeof(ControleBusca),
                new PropertyMetadata("REsultado não encontrado", OnEmptyStateTextChanged));

        public string EmptyStateText
        {
            get { return (string)GetValue(EmptyStateTextProperty); }
            set { SetValue(EmptyStateTextProperty, value); }
        }


        /// <summary>
        /// Timer elapses on a thread-pool thread, so OnTimedEvent must go through the Dispatcher
        /// before it touches any control. Turning Enabled off and on again restarts the 200 ms
        /// interval, which makes each keystroke push the search back.
        /// </summary>
        private Timer timerBusca = new Timer { Interval = 200 };//Timer para iniciar a Busca 
        /// <summary>
        /// A value of -1 means that no row is selected, so the first Down key moves to row 0.
        /// </summary>
        private int selectedIndex = -1;//Index dos items selecionados


        public ControleBusca()
        {
            InitializeComponent();
            // Subscribed once in the constructor; every later start only toggles Enabled.
            timerBusca.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        /// <summary>
        /// Changing the filter chip reruns the search with the current text so the list matches the
        /// new filter. Any exception from the search is dropped in the empty catch.
        /// </summary>
        private void LbFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CarregarBusca(txtSearch.Text.ToLower());
            }
            catch (Exception ex)
            {

            }




        }

        /// <summary>
        /// The close button of a chip has the filter string as its DataContext. Deselecting the
        /// matching ListBoxItem raises LbFilters_SelectionChanged, which repeats the search without
        /// that filter.
        /// </summary>
        private void FilterClose_Click(object sender, RoutedEventArgs e)
        {
            // A button without a DataContext has no chip to find, so the click is ignored.
            if (!(sender is Button btn) || btn.DataContext == null)
                return;

            // pega o item da ListBox (ListBoxItem embrulhando a string)
            if (lbFilters.ItemContainerGenerator.ContainerFromItem(btn.DataContext) is ListBoxItem lbi)
            {
                lbi.IsSelected = false; // desseleciona
            }
        }

        /// <summary>
        /// Método responsável por atualizar o placeholder do TextBox
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnPlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ControleBusca ucBusca)
            {
                ucBusca.UpdatePlaceholderText(e.NewValue as string);
            }
        }

        private void UpdatePlaceholderText(string newText)
        {
            // Encontrar o TextBlock dentro do TextBox usando o nome "PlaceholderTextBlock"
            var placeholderTextBlock = (TextBlock)txtSearch.Template.FindName("PlaceholderTextBlock", txtSearch);

            // If the template holds no element with that name, the new text is not shown.
            if (placeholderTextBlock != null)
            {
                placeholderTextBlock.Text = newText;
            }
        }

        /// <summary>
        /// Método para altera o tamanho da LsitView de subtitulos
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void OnMaxListViewHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ControleBusca controle)
            {
                var newValue = (double)e.NewValue;

                // The template part can be null before InitializeComponent has run, so the new
                // height is then not applied.
                if (controle.lvResultados != null)
                {
                    controle.lvResultados.MaxHeight = newValue;
                }
            }
        }

        private static void OnEmptyStateTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ControleBusca ucBusca)
            {
                ucBusca.UpdateEmptyStateText(e.NewValue as string);
            }
        }

        private void UpdateEmptyStateText(string newText)
        {
            EmptyStateTextBlock.Text = newText;

        }
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {

            // Turning the timer off here makes it fire once per burst of typing instead of
            // repeating every 200 ms.
            timerBusca.Enabled = false;
            // Invoke blocks the timer thread until the search has finished on the UI thread, so
            // two searches never run at the same time.
            this.Dispatcher.Invoke(() =>
            {
                CarregarBusca(txtSearch.Text.ToLower());
            });

        }

        /// <summary>
        /// Hides both the results and the filter chips and moves focus to bd1, which takes it off
        /// the search box.
        /// </summary>
        public void EsconderResultados()
        {
            lbResults.Visibility = Visibility.Hidden;
            ScrollFiltro.Visibility = Visibility.Hidden;
            PopResults.IsOpen = false;
            bd1.Focus();
        }
        public void ExibirResultados()
        {
            if (FiltroAtivo) ScrollFiltro.Visibility = Visibility.Visible;
            // The popup opens only when the last search returned rows; the chips can still appear
            // with an empty list.
            if (lvResultados.Items.Count != 0)
            {
                lbResults.Visibility = Visibility.Visible;
                PopResults.IsOpen = true;

            }
        }

        private void TxtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            EsconderResultados();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty text returns before the timer is restarted, so deleting all characters by
            // typing starts no search and the last list stays in place; the clear paths restart
            // the timer themselves.
            if ((sender as TextBox).Text == "")
            {
                if (!SubmeterResultado)
                {
                    btLimparTexto.Visibility = Visibility.Hidden;
                }
                tbIconSearch.Visibility = Visibility.Visible;
                return;

            }
            else
            {
                if (!SubmeterResultado)
                {
                    btLimparTexto.Visibility = Visibility.Visible;
                }
                tbIconSearch.Visibility = Visibility.Hidden;
            }

            // Stop and start restarts the 200 ms countdown: typing "abc" quickly runs a single
            // search for "abc" 200 ms after the last key.
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;

            // The popup is opened at once, before the delayed search fills it.
            if ((sender as TextBox).Text != "")
            {
                lbResults.Visibility = Visibility.Visible;
                PopResults.IsOpen = true;
            }


        }

        /// <summary>
        /// Setting Text raises TextChanged right away, which opens the popup and restarts the
        /// timer; EsconderResultados then closes the popup again, while the delayed search still
        /// reloads the list using the picked row's Linha1Col1 as text.
        /// </summary>
        private void LvClique(ItenBusca itemBusca)
        {
            txtSearch.Text = itemBusca?.Linha1Col1;
            EsconderResultados();

            if (!SubmeterResultado)
            {
                // Without SubmeterResultado the host gets the row at once; a null row, as from a
                // ListViewItem whose content is not an ItenBusca, is passed on as null.
                RetornoSelection?.Invoke(itemBusca);
            }
            else itemSelecionado = itemBusca;
        }

        private void lbResultsItem_Click(object sender, MouseButtonEventArgs e)
        {
            var itemBusca = ((ListViewItem)sender).Content as ItenBusca;
            LvClique(itemBusca);
        }

        /// <summary>
        /// Does nothing until a row has been picked while SubmeterResultado is set.
        /// </summary>
        private void btIconSend_Click(object sender, RoutedEventArgs e)
        {
            if (itemSelecionado != null) RetornoSelection?.Invoke(itemSelecionado);
        }

        private void TxtSearch_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (!buscaEscondida) Mouse.Capture(this, CaptureMode.SubTree);
        }

        /// <summary>
        /// Capturing the mouse on the whole subtree lets WPF report clicks outside the control,
        /// which HandleClickOutsideOfControl uses to hide the popup.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ExibirResultados();
            Mouse.Capture(this, CaptureMode.SubTree);
            AddHandler();
        }

        /// <summary>
        /// The handler is removed before it is added so repeated clicks on the grid attach it at
        /// most once; the final true makes it run even for events already marked handled.
        /// </summary>
        private void AddHandler()
        {
            this.RemoveHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent,
              new MouseButtonEventHandler(HandleClickOutsideOfControl));
            this.AddHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent,
              new MouseButtonEventHandler(HandleClickOutsideOfControl), true);
        }

        /// <summary>
        /// Hides the results and releases the capture. buscaEscondida is true only for the length
        /// of the release, so TxtSearch_LostMouseCapture does not recapture the mouse at that
        /// moment.
        /// </summary>
        void HandleClickOutsideOfControl(object sender, MouseButtonEventArgs e)
        {

            if (!buscaEscondida)
            {
                EsconderResultados();
                buscaEscondida = true;
                ReleaseMouseCapture();

                buscaEscondida = false;
            }
        }

        private void TextBlock_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    // Up and Down are marked handled so the caret in the text box does not move
                    // while the list selection does.
                    e.Handled = true;
                    // Up stops at row 0; from -1 it does nothing.
                    if (selectedIndex > 0)
                    {
                        selectedIndex--;
                        lvResultados.SelectedIndex = selectedIndex;
                        lvResultados.ScrollIntoView(lvResultados.SelectedItem);

                    }
                    break;

                case Key.Down:
                    e.Handled = true;
                    // Down stops at the last row: with 3 rows the index goes -1, 0, 1, 2 and then
                    // stays; with no rows, -1 < -1 is false, so nothing changes.
                    if (selectedIndex < lvResultados.Items.Count - 1)
                    {
                        selectedIndex++;
                        lvResultados.SelectedIndex = selectedIndex;
                        lvResultados.ScrollIntoView(lvResultados.SelectedItem);
                    }
                    break;

                case Key.Return:
                    // Enter works only when a row was chosen by arrow keys or mouse; otherwise the
                    // key is left to the text box.
                    if (lvResultados.SelectedItem != null)
                    {
                        LvClique((ItenBusca) lvResultados.SelectedItem);
                        
                    }
                    break;

                case Key.Escape:
                    EsconderResultados();
                    break;

            }
        }


        private void TextBlock_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Back:
                case Key.Delete:
                    // Runs only when the box holds nothing or only whitespace after the key. Clear
                    // sets the text to empty, and TextChanged then returns before the timer, so
                    // the timer is restarted here to reload an empty list, and the host is told
                    // that there is no selection.
                    if (txtSearch.SelectionLength == 0 && String.IsNullOrWhiteSpace(txtSearch.Text))
                    {
                        txtSearch.Clear();
                        timerBusca.Enabled = false;
                        timerBusca.Enabled = true;
                        RetornoSelection?.Invoke(null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Keeps selectedIndex in step when the selection changes by mouse or by a new ItemsSource,
        /// so the arrow keys continue from the row that is actually selected.
        /// </summary>
        private void LvResultados_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Obtemos o Index do item selecionado 
            selectedIndex = lvResultados.SelectedIndex;


        }

        private void LimparTexto_ButtonClick(object sender, RoutedEventArgs e)
        {
            LimparBusca();

        }

        /// <summary>
        /// The text change alone starts no search, because TextChanged returns early on an empty
        /// text, so the timer is restarted to load the empty list. Focus goes back to the box for
        /// new typing.
        /// </summary>
        private void LimparBusca()
        {

            txtSearch.Text = "";
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
            EsconderResultados();
            RetornoSelection?.Invoke(null);
            txtSearch.Focus();



        }

        /// <summary>
        /// Same clearing as LimparBusca for callers outside the control, but focus is not moved
        /// back to the text box.
        /// </summary>
        public void LimparBuscaEventoInvocado()
        {
            txtSearch.Text = "";
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
            RetornoSelection?.Invoke(null);

            EsconderResultados();
        }

        /// <summary>
        /// These flags are read only here, so changing them after the control has loaded has no
        /// effect on these parts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The empty-state panel is made visible inside lbResults while the popup itself stays
            // closed.
            if (AbrirLvEmptyState)
            {
                PopResults.IsOpen = false;
                lbResults.Visibility = Visibility.Visible;
                spEmptyStateBusca.Visibility = Visibility.Visible;
            }

            if (SubmeterResultado)
            {
                tbIconSearch.Visibility = Visibility.Hidden;
                btIconSend.Visibility = Visibility.Visible;
            }
            if (FocarNoCampoTexto)
            {
                txtSearch.Focus();
            }
        }

        /// <summary>
        /// Método para a busca por unidade
        /// </summary>
        /// <param name="unidadeId"></param>
        public void SetBuscaPorUnidade(int? unidadeId)
        {
            // The unit stays in effect for every later search until this method is called again
            // with null.
            UnidadeIdBusca = unidadeId;

            // Limpar busca atual
            txtSearch.Text = "";
            // Stopping the timer cancels a search still pending from earlier typing, which would
            // otherwise replace the unit's list 200 ms later.
            timerBusca.Stop();
            RetornoSelection?.Invoke(null);

            if (unidadeId.HasValue)
            {
                // Carregar todos os moradores e visitantes autorizados da unidade
                CarregarBusca("", true);
                ExibirResultados();
                txtSearch.Focus();
            }
            else
            {
                EsconderResultados();
            }
        }
        /// <summary>
        /// Searches the kinds of record that the host switched on (Carregar*) for the typed text and shows the results;
        /// with a unit set by SetBuscaPorUnidade only the residents and authorizations of that unit are searched, all of
        /// them when todosDaUnidade is true. The selected filter chip narrows the search to one kind.
        /// </summary>
        public void CarregarBusca(string texto, bool todosDaUnidade = false)
        {
            // Callers already pass lower-case text, but a null is turned into "" here and
            // surrounding spaces are dropped, so "  Ana " searches for "ana".
            texto = (texto ?? "").Trim().ToLower();
            var filtro = GetFiltro();
            var itens = new List<ItenBusca>();

            // An empty text with no unit listing skips the database entirely and leaves an empty
            // list.
            if (texto != "" || todosDaUnidade)
            {
                using (var db = new IntegradorDbContext())
                {
                    if (UnidadeIdBusca.HasValue)
                    {
                        itens.AddRange(BuscarMoradores(db, texto));
                        itens.AddRange(BuscarAutorizacoes(db, texto));
                    }
                    else
                    {
                        // Each query applies Take before ToList, so at most 30 rows per kind come
                        // back; mapping to ItenBusca runs in memory afterwards. Without a filter
                        // up to seven kinds are added in this order, so the list can hold up to
                        // 210 rows.
                        if (CarregarCondominio && filtro == FiltroBusca.FILTRO_NONE)
                            itens.AddRange(db.CondominioRelacionado.Where(x => x.ativo && !x.oculto && x.nome.ToLower().Contains(texto)).OrderBy(x => x.nome).Take(LIMITE_BUSCA).ToList()
                                .Select(x => new ItenBusca { Nome = x.nome, Linha1Col1 = x.nome, Grupo = "COND", CondominioId = x.condominio, CondominioNome = x.nome }));
                        // Matches the joined "block unit" text, so block "A" with unit "101" is
                        // found by "a 1" as well as by "101".
                        if (CarregarUnidade && (filtro == FiltroBusca.FILTRO_NONE || filtro == FiltroBusca.FILTRO_UNIDADE))
                            itens.AddRange((from u in db.Unidade
                                            join b in db.Bloco on u.bloco_id equals b.bloco
                                            where u.ativo && (CondominioIdFiltro == null || b.condominio_id == CondominioIdFiltro)
                                                && (b.nome + " " + u.nome).ToLower().Contains(texto)
                                            orderby b.nome, u.nome
                                            select new { u, b }).Take(LIMITE_BUSCA).ToList()
                                .Select(x => new ItenBusca { Nome = x.u.nome, Linha1Col1 = x.b.nome + " " + x.u.nome, BlocoUnidade = x.b.nome + " " + x.u.nome, Grupo = "UNI", UnidadeId = x.u.unidade, BlocoId = x.b.bloco }));
                        if (CarregarArea && filtro == FiltroBusca.FILTRO_NONE)
                            itens.AddRange(db.Area.Where(x => x.ativo && x.nome.ToLower().Contains(texto)).OrderBy(x => x.nome).Take(LIMITE_BUSCA).ToList()
                                .Select(x => new ItenBusca { Nome = x.nome, Linha1Col1 = x.nome, Grupo = "AREA", AreaId = x.area }));
                        if (CarregarMorador && (filtro == FiltroBusca.FILTRO_NONE || filtro == FiltroBusca.FILTRO_MORADOR))
                            itens.AddRange(BuscarMoradores(db, texto));
                        // A visitor whose ativo is null still counts, since only false is
                        // excluded. The document number is matched against the text as typed,
                        // without lowering it.
                        if (CarregarVisitante && (filtro == FiltroBusca.FILTRO_NONE || filtro == FiltroBusca.FILTRO_VISITANTE))
                            itens.AddRange(db.Visitante.Where(x => x.ativo != false && (!SomentesVisitantesComAcesso || x.dentro_condominio == true)
                                    && (x.nome.ToLower().Contains(texto) || x.documento.Contains(texto))).OrderBy(x => x.nome).Take(LIMITE_BUSCA).ToList()
                                .Select(x => new ItenBusca { Nome = x.nome, Linha1Col1 = x.nome, Linha1Col2 = x.documento, Linha2Col1 = x.empresa, Grupo = "VIS", VisitanteIdLocal = x.id_local }));
                        // Authorizations appear only through this filter and depend on no
                        // Carregar* flag.
                        if (filtro == FiltroBusca.FILTRO_AUTORIZACAO)
                            itens.AddRange(BuscarAutorizacoes(db, texto));
                        if (CarregarModulo && filtro == FiltroBusca.FILTRO_NONE)
                            itens.AddRange(db.Modulo.Where(x => x.ativo && (x.nome.ToLower().Contains(texto) || x.ip.Contains(texto))).OrderBy(x => x.nome).Take(LIMITE_BUSCA).ToList()
                                .Select(ItenBusca.DoModulo));
                        // Matches the nickname, or the machine name when there is no nickname, or
                        // the IP. There is no ordering before Take, so which 30 clients come back
                        // is left to the database.
                        if (CarregarClientes && filtro == FiltroBusca.FILTRO_NONE)
                            itens.AddRange(db.Client.Where(x => (x.apelido ?? x.nome_da_maquina).ToLower().Contains(texto) || x.ip.Contains(texto)).Take(LIMITE_BUSCA).ToList()
                                .Select(ItenBusca.DoClient));
                    }
                }
            }

            // A new list invalidates the old position, so keyboard navigation starts again from
            // before the first row.
            selectedIndex = -1;
            lvResultados.ItemsSource = itens;
            // The empty-state text appears only when a search found nothing for typed text, or
            // when AbrirLvEmptyState asks for it even with no text.
            spEmptyStateBusca.Visibility = itens.Count == 0 && (texto != "" || AbrirLvEmptyState) ? Visibility.Visible : Visibility.Collapsed;
        }

        private const int LIMITE_BUSCA = 30;

        private IEnumerable<ItenBusca> BuscarMoradores(IntegradorDbContext db, string texto)
        {
            // Inner joins drop a resident whose person, unit or block row is missing. The null
            // checks on UnidadeIdBusca and CondominioIdFiltro make each of those filters apply
            // only when it is set.
            return (from m in db.Morador
                    join p in db.Pessoa on m.pessoa_id_local equals p.id_local
                    join u in db.Unidade on m.unidade_id equals u.unidade
                    join b in db.Bloco on u.bloco_id equals b.bloco
                    where m.ativo && (UnidadeIdBusca == null || m.unidade_id == UnidadeIdBusca)
                        && (CondominioIdFiltro == null || b.condominio_id == CondominioIdFiltro)
                        && p.nome.ToLower().Contains(texto)
                    orderby p.nome
                    select new { m, p, u, b }).Take(LIMITE_BUSCA).ToList()
                .Select(x => new ItenBusca
                {
                    Nome = x.p.nome,
                    Linha1Col1 = x.p.nome,
                    Linha1Col2 = x.b.nome + " " + x.u.nome,
                    BlocoUnidade = x.b.nome + " " + x.u.nome,
                    Grupo = "MOR",
                    MoradorIdLocal = x.m.id_local,
                    PessoaIdLocal = x.p.id_local,
                    UnidadeId = x.u.unidade,
                    BlocoId = x.b.bloco
                });
        }

        private IEnumerable<ItenBusca> BuscarAutorizacoes(IntegradorDbContext db, string texto)
        {
            // Filters by the unit when one is set but ignores CondominioIdFiltro; the row also
            // carries the linked visitor id so the host can reach that visitor.
            return db.AutorizacaoAcesso.Where(x => x.ativo && (UnidadeIdBusca == null || x.unidade_id == UnidadeIdBusca) && x.nome.ToLower().Contains(texto))
                .OrderBy(x => x.nome).Take(LIMITE_BUSCA).ToList()
                .Select(x => new ItenBusca { Nome = x.nome, Linha1Col1 = x.nome, Linha1Col2 = x.documento, Grupo = "AUT", AutorizacaoIdLocal = x.id_local, VisitanteIdLocal = x.visitante_id_local, UnidadeId = x.unidade_id });
        }

        /// <summary>
        /// Turns the selected chip's string into a filter. No chip, an empty string or an unknown
        /// label gives FILTRO_NONE, and both spellings of authorization are accepted.
        /// </summary>
        public FiltroBusca GetFiltro()
        {
            try
            {
                // lbFilters is null before InitializeComponent, and a chip that is not a string
                // also falls back to FILTRO_NONE.
                var texto = lbFilters?.SelectedItem as string;
                if (string.IsNullOrWhiteSpace(texto))
                    return FiltroBusca.FILTRO_NONE;

                switch (texto.Trim().ToLowerInvariant())
                {
                    case "unidade": return FiltroBusca.FILTRO_UNIDADE;
                    case "morador": return FiltroBusca.FILTRO_MORADOR;
                    case "visitante": return FiltroBusca.FILTRO_VISITANTE;
                    case "autorizacao":
                    case "autorização": return FiltroBusca.FILTRO_AUTORIZACAO;
                    default: return FiltroBusca.FILTRO_NONE;
                }
            }
            catch
            {
                return FiltroBusca.FILTRO_NONE;
            }
        }

        /// <summary>
        /// One row of the result list. Linha1Col1 is also the text copied into the search box on a
        /// pick, and Grupo decides the icon and which id fields are filled.
        /// </summary>
        public class ItenBusca
        {
            internal static string NomeModulo(MiveMex.DB.Model.Modulo modulo)
            {
                // Without a model name the module type id is shown as its ModuloTipo name; a
                // missing type id is treated as 1.
                if (string.IsNullOrWhiteSpace(modulo.modelo_nome))
                    return ((ModuloTipo)modulo.modulo_tipo_id.GetValueOrDefault(1)).ToString();

                return modulo.modelo_nome;
            }

            internal static string DescricaoTipoClient(bool servidor)
            {
                // A null servidor flag reaches here as false, so such a machine is shown as
                // "Client".
                return servidor ? "Servidor" : "Client";
            }

            /// <summary>
            /// A module or workstation suggested by the IP search (Logs): the IP comes first, as a pick copies
            /// Linha1Col1 into the box; the name goes below.
            /// </summary>
            public static ItenBusca DoModulo(MiveMex.DB.Model.Modulo x)
            {
                return new ItenBusca { Nome = x.nome, Linha1Col1 = x.ip, Linha1Col2 = NomeModulo(x), Linha2Col1 = x.nome, Grupo = "MOD" };
            }

            public static ItenBusca DoClient(MiveMex.DB.Model.Client x)
            {
                // The IP comes first as for modules, and the nickname falls back to the machine
                // name for both the name and the second line.
                return new ItenBusca { Nome = x.apelido ?? x.nome_da_maquina, Linha1Col1 = x.ip, Linha1Col2 = DescricaoTipoClient(x.servidor ?? false), Linha2Col1 = x.apelido ?? x.nome_da_maquina, Grupo = "CLIE" };
            }

            public string Nome { get; set; }
            public string Linha1Col1 { get; set; }
            public string Linha1Col2 { get; set; }
            public string Linha2Col1 { get; set; }
            public string Linha2Col2 { get; set; }
            public string BlocoUnidade { get; set; }

            object foto;
            /// <summary>
            /// Reading Foto always derives the value from Grupo and also sets Icone_alternativo as
            /// a side effect.
            /// </summary>
            public object Foto { get { return GetFoto(Grupo, null); } set => foto = value; }
            public string Grupo { get; set; }
            public int? VisitanteIdLocal { get; set; }
            public int? MoradorIdLocal { get; set; }
            public int? PessoaIdLocal { get; set; }
            public int? AutorizacaoIdLocal { get; set; }
            public int? VeiculoIdLocal { get; set; }
            public int? UnidadeId { get; set; }
            public int? BlocoId { get; set; }
            public int? AreaId { get; set; }
            public int? CondominioId { get; set; }
            public string CondominioNome { get; set; }

            public string Icone_alternativo { get; set; }
            /// <summary>
            /// Groups that have an icon return null as the photo and set the icon name; any other
            /// group, such as "VIS" or "AUT", gets the default visitor photo and leaves the icon
            /// unchanged.
            /// </summary>
            private string GetFoto(string Grupo, string imagem)
            {
                if (imagem != null) return imagem;

                switch (Grupo)
                {
                    case "MOR":
                    case "FUN":
                        Icone_alternativo = "person";
                        return null;
                    case "VEI":
                        Icone_alternativo = "directions_car";
                        return null;
                    case "UNI":
                        Icone_alternativo = "sensor_door";
                        return null;
                    case "COND":
                    case "AREA":
                        Icone_alternativo = "home_work";
                        return null;
                    case "CLIE":
                        Icone_alternativo = "desktop_windows";
                        return null;
                    case "MOD":
                        Icone_alternativo = "screen_lock_portrait";
                        return null;
                    default:
                        return GlobalVariables.FOTO_PADRAO_VISITANTE;
                }
            }
        }

        /// <summary>
        /// FILTRO_NONE comes first, so it is also the enum's default value.
        /// </summary>
        public enum FiltroBusca
        {
            FILTRO_NONE,
            FILTRO_UNIDADE,
            FILTRO_MORADOR,
            FILTRO_VISITANTE,
            FILTRO_AUTORIZACAO
        }

    }
}
