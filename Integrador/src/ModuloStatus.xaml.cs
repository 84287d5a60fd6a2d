/*
 * Runs a WPF window that edits one Modulo record and shows its receptors, outputs, status history
 * and the write state of the credentials queued for it. The constructor loads the record by id and
 * fills the form; a null record means the next save creates a new one. Sync data flows from
 * CarregarSincronismoCredencial into _moduloList, then through ApplyModuloFilter (status,
 * operation and owner), then into UpdateModuloPagination, which sorts and pages it into lvModulo.
 * A two-second timer reloads that data only while the sync tab is selected. Saving writes the form
 * back through a fresh context, calls the module controller and hub, and closes the window, which
 * raises ModuloCadastrado.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Utility;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Combo = Integrador.Utility.Combo;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para ModuloStatus.xaml
    /// </summary>
    public partial class ModuloStatus : Window
    {
        /// <summary>
        /// Entity loaded in the constructor, or null when the window creates a new module. After a
        /// save it holds the entity that was written.
        /// </summary>
        private Modulo modulo;
        /// <summary>
        /// Single holder of the password. The masked and plain-text boxes each copy from and into
        /// it, so whichever box is visible at save time, this value is what gets stored.
        /// </summary>
        private string senhaModulo = "";
        /// <summary>
        /// Status code compared to the int value of SincView.Status in ApplyModuloFilter; null
        /// means no status filter. The constructor sets it to 1 so the sync tab opens on the first
        /// status button.
        /// </summary>
        private int? _currentFilterStatus = null;
        /// <summary>
        /// Full, unfiltered sync list from the last load; filters and paging always start again
        /// from this list.
        /// </summary>
        private List<SincView> _moduloList = new List<SincView>();
        /// <summary>
        /// Zero-based page index; UpdateModuloPagination pulls it back into range when it
        /// overshoots.
        /// </summary>
        private int _moduloPageIndex = 0;
        private int _moduloPageSize = 30;
        private string _ownerFilter = "Todos";
        private string _operacaoFilter = "Todas";
        /// <summary>
        /// Transforms for the refresh icons, so their rotation can be animated directly; if they
        /// are null, the refresh handler falls back to a storyboard resource.
        /// </summary>
        private System.Windows.Media.RotateTransform _refreshModulosRotate;
        private System.Windows.Media.RotateTransform _refreshHistoricoRotate;
        private System.Windows.Threading.DispatcherTimer _timerSincronismo;
        /// <summary>
        /// Set while a timer-driven reload runs, so a tick that arrives during a reload does
        /// nothing.
        /// </summary>
        private bool _carregandoSincronismo;
        /// <summary>
        /// Module id used by the sync tab: the loaded entity's id, else the constructor argument,
        /// else 0.
        /// </summary>
        private int _moduloIdLocal;

        /// <summary>
        /// Raised from Window_Closing with the current entity, which can still be null when a new
        /// module is closed without saving.
        /// </summary>
        public event ModuloCadastrado ModuloCadastrado;

        public ModuloStatus(int? ModuloIdLocal = null)
        {
            InitializeComponent();
            // Prepare rotate transform for refresh icon so we can animate without storyboard issues
            try
            {
                // Any failure here is swallowed. The transforms can then stay null, and
                // BtRefreshHistorico_Click uses its storyboard fallback.
                _refreshModulosRotate = new System.Windows.Media.RotateTransform(0);
                var tbm = this.FindName("RefreshModulosIcon") as TextBlock;
                if (tbm != null)
                {
                    tbm.RenderTransform = _refreshModulosRotate;
                }
                _refreshHistoricoRotate = new System.Windows.Media.RotateTransform(0);
                var tbh = this.FindName("RefreshHistoricoIcon") as TextBlock;
                if (tbh != null)
                {
                    tbh.RenderTransform = _refreshHistoricoRotate;
                }
            }
            catch
            {
            }

            // The context is disposed right away, so modulo is a detached copy; BtSalvar_Click
            // loads it again before changing it.
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                modulo = db.Modulo.Where(x => x.modulo == ModuloIdLocal).FirstOrDefault();
            }
            // The maker combo must have its items before CarregarDados picks a maker from them.
            Combo.CarregarModuloFabricante(ref cbFabricante);
            this.CloseButton.Click += (s, e) => Close();
            CarregarDados(ModuloIdLocal);
            CarregarReceptores(ModuloIdLocal);
            CarregarSaidas(ModuloIdLocal);
            // Only the filter value is set here; no filtering runs until the sync tab is opened.
            _currentFilterStatus = 1;
            _moduloIdLocal = modulo?.modulo ?? ModuloIdLocal.GetValueOrDefault();
            // The timer is created but not started; tcModuloStatus_SelectionChanged starts and
            // stops it.
            _timerSincronismo = new System.Windows.Threading.DispatcherTimer();
            _timerSincronismo.Interval = TimeSpan.FromSeconds(2);
            _timerSincronismo.Tick += TimerSincronismo_Tick;
        }

        private void UpdateModuloPagination(IEnumerable<SincView> source)
        {
            // A null source counts as an empty list, so the grid and labels are still cleared.
            var list = source?.OrderBy(x => x.Identificador).ToList() ?? new List<SincView>();
            int total = list.Count;
            // Example: 65 rows with a page size of 30 give Ceiling(2.17) = 3 pages.
            int totalPages = (int)Math.Ceiling((double)total / _moduloPageSize);
            // Clamps an index moved past the end by the forward button or by a filter that shrank
            // the list. With 3 pages, index 5 becomes 2; with 0 rows, totalPages is 0 and the
            // index becomes Max(0, -1) = 0.
            if (_moduloPageIndex >= totalPages) _moduloPageIndex = Math.Max(0, totalPages - 1);
            // Continuing the example: index 2 starts at row 60 and takes the last 5 rows, so the
            // labels read "Mostrando 5 de 65 itens." and "Página 3 de 3".
            int pageStart = _moduloPageIndex * _moduloPageSize;
            var page = list.Skip(pageStart).Take(_moduloPageSize).ToList();
            try
            {
                if (this.lvModulo == null)
                {
                    // View not yet initialized — skip UI update
                    return;
                }
                this.lvModulo.ItemsSource = page;
            }
            catch { }
            try
            {
                // FindName returns null for a name the XAML doesn't define, and each label update
                // is skipped in that case.
                var tbCountLocal = this.FindName("tbModuloCount") as TextBlock;
                if (tbCountLocal != null) tbCountLocal.Text = $"Mostrando {page.Count} de {total} itens.";
                var tbPaginaLocal = this.FindName("tbModuloPagina") as TextBlock;
                // An empty list shows no page label at all instead of "Página 1 de 1".
                if (tbPaginaLocal != null) tbPaginaLocal.Text = total == 0 ? "" : $"Página {_moduloPageIndex + 1} de {Math.Max(1, totalPages)}";
            }
            catch { }
        }

        private void BtModuloPaginacaoVoltar_Click(object sender, RoutedEventArgs e)
        {
            // The index never goes below 0; clicking back on the first page just redraws it.
            if (_moduloPageIndex > 0) _moduloPageIndex--;
            ApplyModuloFilter(_currentFilterStatus);
        }

        private void BtModuloPaginacaoAvancar_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound here; UpdateModuloPagination clamps the index when the filter runs
            // again.
            _moduloPageIndex++;
            ApplyModuloFilter(_currentFilterStatus);
        }

        public void CarregarReceptores(int? ModuloIdLocal = null)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Lists only the receptors whose modulo_id equals the given id; Id keeps the
                // receptor key for the editor windows.
                var receptores = db.Receptor
                    .Where(rec => rec.modulo_id == ModuloIdLocal)
                    .Select(rec => new ReceptorRow
                    {
                        Nome = rec.nome,
                        Tipo = rec.receptor_tipo,
                        Receptor = rec.receptor_numero,
                        BoolAtivo = rec.ativo,
                        Id = rec.receptor
                    });
                this.LvReceptores.ItemsSource = receptores.ToList();
            }
        }

        public void CarregarSaidas(int? ModuloIdLocal = null)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Inner join: outputs without a matching receptor, and receptors without outputs,
                // produce no rows. Correspondencia is not filled here.
                var saidas = db.Receptor
                    .Join(db.ReceptorSaida,
                        rec => rec.receptor,
                        recSaida => recSaida.receptor_id,
                        (rec, recSaida) => new { rec, recSaida })
                    .Where(x => x.rec.modulo_id == ModuloIdLocal)
                    .Select(x => new SaidaRow
                    {
                        Receptor = x.rec.nome,
                        Saida = x.recSaida.nome,
                        Numero = x.recSaida.numero,
                        DirecaoSigla = x.recSaida.direcao,
                        BoolAtivo = x.recSaida.ativo,
                        Id = x.recSaida.receptor_saida
                    });
                // The NaturalComparer ordering runs in memory after the query, since the query
                // provider can't translate a custom comparer.
                this.lvSaidas.ItemsSource = saidas.ToList().OrderBy(x => x.Receptor, new NaturalComparer()).ToList();
            }
        }

        public void CarregarHistorico(int modulo_id_local)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Newest entries first. This query is the same as in FetchHistoricoList, but this
                // version writes straight to the grid and so must run on the UI thread.
                var historicos = db.ModuloHistorico
                    .Where(x => x.modulo_id == modulo_id_local)
                    .OrderByDescending(x => x.dt_hora)
                    .Select(x => new HistoricoRow
                    {
                        Status = x.status,
                        data = x.dt_hora
                    }).ToList();
                this.lvHistorico.ItemsSource = historicos;
            }
        }

        // Returns a snapshot of the historico list for the given modulo (does not modify UI).
        private List<HistoricoRow> FetchHistoricoList(int modulo_id_local)
        {
            using (var db = new IntegradorDbContext())
            {
                // Returns the rows without touching any control, so BtRefreshHistorico_Click can
                // call it from a worker thread.
                var items = db.ModuloHistorico
                    .Where(x => x.modulo_id == modulo_id_local)
                    .OrderByDescending(x => x.dt_hora)
                    .Select(x => new HistoricoRow
                    {
                        Status = x.status,
                        data = x.dt_hora
                    })
                    .ToList();
                return items;
            }
        }

        private void CarregarDados(int? ModuloIdLocal = null)
        {
            // In create mode nothing is loaded and the form keeps its XAML defaults.
            if (modulo != null)
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    // Loads the module with its optional type by the id passed in, not by
                    // modulo.modulo; the constructor passes the same id to both.
                    var dadosModulo = db.Modulo
                        .GroupJoin(db.ModuloTipo,
                            mod => mod.modulo_tipo_id,
                            modTipo => modTipo.modulo_tipo,
                            (mod, modTipos) => new { mod, modTipos })
                        .SelectMany(x => x.modTipos.DefaultIfEmpty(), (x, modTipo) => new { x.mod, modTipo })
                        .Where(x => x.mod.modulo == ModuloIdLocal)
                        .Select(x => new { x.mod, x.modTipo })
                        .FirstOrDefault();

                    // The join is a left join, so a module whose modulo_tipo_id has no match
                    // leaves modTipo null.
                    if (dadosModulo == null) return;
                    this.tbNome.Text = dadosModulo.mod.nome;
                    this.tbIp.Text = dadosModulo.mod.ip;
                    this.tbPorta.Text = dadosModulo.mod.porta.ToString();
                    this.tbUrl.Text = dadosModulo.mod.url_rtsp;
                    this.tbIpServidor.Text = dadosModulo.mod.servidor_ip;
                    this.tbPortaServidor.Text = dadosModulo.mod.servidor_porta.ToString();
                    this.tbIndice.Text = dadosModulo.mod.indice.ToString();
                    this.tbUsuario.Text = dadosModulo.mod.login;
                    this.tbSenhaPassWord.Password = dadosModulo.mod.senha;
                    this.tbSenha.Text = dadosModulo.mod.senha;
                    // Seeds the shared password field, so saving without touching either password
                    // box keeps the stored password.
                    this.senhaModulo = dadosModulo.mod.senha;

                    // A missing type or maker leaves cbFabricante unselected, so cbTipo gets no
                    // items from cbFabricante_SelectionChanged and the type selection below may
                    // find nothing to select.
                    if (dadosModulo.modTipo != null)
                    {
                        if (dadosModulo.modTipo.fabricante != null)
                        {
                            cbFabricante.SelectedValue = dadosModulo.modTipo.fabricante;
                        }
                    }

                    // Order matters: cbTipo gets its items from cbFabricante_SelectionChanged and
                    // cbModelo from cbTipo_SelectionChanged, so maker, type and model are set in
                    // that sequence.
                    cbTipo.SelectedValue = dadosModulo.mod.modulo_tipo_id;
                    cbModelo.SelectedValue = dadosModulo.mod.modelo;

                    // Called from the constructor on the UI thread, where Invoke runs the delegate
                    // at once.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Only the disconnected state changes the name colour; any other status
                        // keeps the default brush.
                        if (dadosModulo.mod.status == (int)MiveMex.Enumeration.ModuloStatus.DESCONECTADO)
                        {
                            this.tbNome.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#f23c52"));
                        }

                        if (dadosModulo.mod.ativo == true)
                        {
                            this.cbAtivo.IsChecked = true;
                        }
                        else
                        {
                            this.cbAtivo.IsChecked = false;
                        }

                        // cbOnline is only ever checked here, never unchecked, so a false value
                        // keeps whatever state the XAML gives it.
                        if (dadosModulo.mod.validacao_online == true)
                        {
                            this.cbOnline.IsChecked = true;
                        }
                    });

                }
            }
        }

        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Nome, IP, porta and índice are the required fields; Validation.Validate gets the
            // array by ref.
            Control[] fields = new Control[] { this.tbNome, tbIp, tbPorta, tbIndice };


            if (!Validation.Validate(ref fields))
            {
                MessageBoxPersonalizada.Show(this, "Preencha os campos obrigatórios", "Não foi possível salvar", "error");
                return;
            }

            // This accepts dotted IPv4 with each octet from 0 to 255. The separator is a
            // literal dot.
            System.Text.RegularExpressions.Regex regexIp = new System.Text.RegularExpressions.Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            if (!regexIp.IsMatch(this.tbIp.Text))
            {
                MessageBoxPersonalizada.Show(this, "Digite um IP válido", "Não foi possível salvar", "error");
                return;
            }

            // Every numeric field is parsed before the context opens, so a bad value stops the
            // save before anything changes.
            int portaValor = 0, indiceValor = 0, portaServidorValor = 0;
            // Empty porta and porta do servidor are allowed and skip parsing; índice must always
            // parse. Example: porta "", índice "3", servidor "abc" fails on the third test.
            if ((tbPorta.Text != "" && !int.TryParse(tbPorta.Text, out portaValor))
                || !int.TryParse(this.tbIndice.Text, out indiceValor)
                || (this.tbPortaServidor.Text != "" && !int.TryParse(this.tbPortaServidor.Text, out portaServidorValor)))
            {
                MessageBoxPersonalizada.Show(this, "Digite valores numéricos válidos", "Não foi possível salvar", "error");
                return;
            }

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                bool novoModulo = false;
                ComboValues cbTipoSelected = cbTipo.SelectedItem as ComboValues;
                ComboValues cbModeloSelected = cbModelo.SelectedItem as ComboValues;

                // A null entity means create mode; the new object is added to the context further
                // down.
                if (modulo == null)
                {
                    modulo = new Modulo();
                    novoModulo = true;
                }
                else
                {
                    // Reloads the row in this context, so the changes below are tracked and
                    // written by SaveChanges.
                    modulo = db.Modulo.Where(x => x.modulo == modulo.modulo).FirstOrDefault();
                }

                modulo.nome = tbNome.Text;
                modulo.ip = tbIp.Text;

                if (tbPorta.Text != "")
                {
                    // An empty port keeps the previous value. The numeric value was checked
                    // above.
                    modulo.porta = portaValor;
                }

                modulo.url_rtsp = tbUrl.Text;

                if (cbTipoSelected != null)
                {
                    modulo.modulo_tipo_id = cbTipoSelected.id;
                }

                if (cbModeloSelected != null)
                {
                    modulo.modelo = cbModeloSelected.id;
                }

                // These fields are overwritten with fixed values on every save, for both new and
                // edited modules.
                modulo.atz_receptor = false;
                modulo.cartao_virtual = false;
                modulo.id_biometria = 0;
                modulo.modo_catraca = "";
                // tbIndice is in the required list, so it is non-empty here, and its numeric
                // value was checked above.
                modulo.indice = indiceValor;
                modulo.servidor_ip = this.tbIpServidor.Text;
                if (this.tbPortaServidor.Text != "")
                {
                    modulo.servidor_porta = portaServidorValor;
                }
                modulo.login = this.tbUsuario.Text;
                // Uses the shared password field and not either box, since only one box is visible
                // and the key-up handlers keep the field current.
                modulo.senha = this.senhaModulo;
                modulo.ativo = cbAtivo.IsChecked.GetValueOrDefault();
                modulo.validacao_online = cbOnline.IsChecked.GetValueOrDefault();
                // Both sync flags are cleared on every save.
                modulo.sincronizado = false;
                modulo.sincronizado_edicao = false;
                if (novoModulo) modulo.pessoa_criacao = GlobalVariables.PessoaLogada.pessoa;


                if (novoModulo)
                {
                    // A new module is always saved as active, whatever cbAtivo shows.
                    modulo.ativo = true;
                    modulo.condominio_id = GlobalVariables.ID_CONDOMINIO;
                    modulo.dt_insert = DateTime.Now;
                    db.Modulo.Add(modulo);
                }
                else
                {
                    modulo.dt_update = DateTime.Now;
                }

                db.SaveChanges();

                if (novoModulo)
                {
                    MessageBoxPersonalizada.Show(this, "Módulo cadastrado com sucesso", "Sucesso", "info");
                }
                else
                {
                    MessageBoxPersonalizada.Show(this, "Módulo editado com sucesso", "Sucesso", "info");
                }

                // These run only after SaveChanges has succeeded, so they see the saved row.
                Integrador.Controller.ModuloController.ConfigurarModulos();
                Connectivity.SignalR.Hub.IntegradorHub.AtualizarMonitoramentoDeModulo();

                // Closing raises ModuloCadastrado through Window_Closing with the saved entity.
                Close();
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the row container, and its Content is the bound ReceptorRow; other
            // senders or row types are ignored.
            var item = sender as ListViewItem;
            if (item == null) return;

            var row = item.Content as ReceptorRow;
            if (row == null) return;

            // Opens the receptor editor modally, owned by the main window and not by this window.
            var win = new ReceptorJanela(row.Id)
            {
                Owner = Application.Current.MainWindow
            };

            win.ShowDialog();
        }

        private void ListViewItem_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;
            if (item == null) return;

            var row = item.Content as SaidaRow;
            if (row == null) return;

            // Same as the receptor handler, but opens the output editor with the SaidaRow key.
            var win = new SaidaJanela(row.Id)
            {
                Owner = Application.Current.MainWindow
            };

            win.ShowDialog();
        }

        private void BtEditarSaidas_Click(object sender, RoutedEventArgs e)
        {
            // The edit button sits inside a row template, so its DataContext is the row it belongs
            // to.
            var row = (sender as FrameworkElement)?.DataContext as SaidaRow;
            if (row == null) return;

            var win = new SaidaJanela(row.Id)
            {
                Owner = Application.Current.MainWindow
            };
            win.ShowDialog();
        }

        private void BtEditarReceptores_Click(object sender, RoutedEventArgs e)
        {
            var row = (sender as FrameworkElement)?.DataContext as ReceptorRow;
            if (row == null) return;

            var win = new ReceptorJanela(row.Id)
            {
                Owner = Application.Current.MainWindow
            };

            win.ShowDialog();
        }
        private void AdicionarReceptores_Click(object sender, RoutedEventArgs e)
        {
            // No id is passed, so the editor opens for a new receptor.
            var win = new ReceptorJanela()
            {
                Owner = Application.Current.MainWindow
            };

            win.ShowDialog();
        }

        private void AdicionarSaida_Click(object sender, RoutedEventArgs e)
        {
            // The new output belongs to the receptor selected in the receptors tab.
            var win = new SaidaJanela(null, (LvReceptores.SelectedItem as ReceptorRow)?.Id)
            {
                Owner = Application.Current.MainWindow
            };

            win.ShowDialog();
        }

        private void BtToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            // The icon TextBlock lives inside the toggle's template, so it is looked up through
            // the template; a missing one only skips the icon change.
            var t = TgSenha.Template.FindName("TbIconTg", TgSenha) as TextBlock;
            if (t != null) t.Text = "visibility";
            this.tbSenhaPassWord.Visibility = Visibility.Visible;
            this.tbSenha.Visibility = Visibility.Collapsed;
            // Unchecked shows the masked box, and the shared value is copied into it so both boxes
            // stay the same.
            this.tbSenhaPassWord.Password = this.senhaModulo;
        }

        private void BtToggle_Checked(object sender, RoutedEventArgs e)
        {
            var t = TgSenha.Template.FindName("TbIconTg", TgSenha) as TextBlock;
            if (t != null) t.Text = "visibility_off";
            this.tbSenhaPassWord.Visibility = Visibility.Collapsed;
            this.tbSenha.Visibility = Visibility.Visible;
            // Checked shows the plain-text box, filled from the same shared value.
            this.tbSenha.Text = this.senhaModulo;
        }

        private void tbSenhaKeyUp(object sender, KeyEventArgs e)
        {
            // Each key release copies the whole text, so the last edit in either box wins.
            this.senhaModulo = this.tbSenha.Text;
        }

        private void tbSenhaPasswordKeyUp(object sender, KeyEventArgs e)
        {
            this.senhaModulo = tbSenhaPassWord.Password;
        }

        private void cbTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTipo.SelectedIndex != -1)
            {
                // Reads the id of the newly added item, not SelectedValue, so it reflects the
                // selection being made.
                int SelectedValue = Utility.Combo.GetNewSelectedValue(e.AddedItems);

                // The model list depends on the chosen type, so it is reloaded and enabled only
                // after a type is picked.
                Utility.Combo.CarregarModuloModelo(ref cbModelo, SelectedValue);
                cbModelo.IsEnabled = true;
                cbModelo.Style = (Style)FindResource("cbStyle");
            }
        }

        private void cbFabricante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbFabricante.SelectedIndex != -1)
            {
                // The selected item is expected to be a ComboValues; any other item type is
                // ignored.
                ComboValues SelectedValue = (sender as ComboBox).SelectedItem as ComboValues;

                if (SelectedValue != null)
                {
                    // Reloading types for a new maker leads to the chain cbTipo_SelectionChanged,
                    // then CarregarModuloModelo.
                    Utility.Combo.CarregarModuloTipo(ref cbTipo, SelectedValue.id);
                }
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Stops the sync timer so no tick fires after the window has closed.
                _timerSincronismo?.Stop();
            }
            catch
            {
            }
            // Raised on every close, both after a save and on cancel.
            ModuloCadastrado?.Invoke(modulo);
            Owner.Activate();
        }

        private void ApplyModuloFilter(int? status)
        {
            try
            {
                // Filters always start from the full list and run in memory, in order: status,
                // operation, owner.
                IEnumerable<SincView> query = _moduloList ?? Enumerable.Empty<SincView>();
                if (status.HasValue)
                {
                    // Status is compared as an int. Example: filter 3 keeps only rows whose
                    // DispositivoStatusEscrita value is 3.
                    query = query.Where(x => (int)x.Status == status.Value);
                }

                // Filtrar por operação se não for "Todas"
                if (!string.IsNullOrWhiteSpace(_operacaoFilter) && _operacaoFilter != "Todas")
                {
                    // operacao holds the label from OperacaoDispositoLabel, such as "Inserir", so
                    // combo items must use those labels. Rows with a null label never match.
                    query = query.Where(x => string.Equals(x.operacao, _operacaoFilter, StringComparison.OrdinalIgnoreCase));
                }

                // Filtrar por owner se não for "Todos"
                if (!string.IsNullOrWhiteSpace(_ownerFilter) && _ownerFilter != "Todos")
                {
                    // Precisa verificar se o dispositivo pertence ao tipo especificado
                    using (var db = new IntegradorDbContext())
                    {
                        // Materialises the rows so far, because each row below needs its own
                        // Dispositivo query.
                        var listaFiltrada = query.ToList();
                        var idsParaManter = new HashSet<int>();

                        foreach (var item in listaFiltrada)
                        {
                            // One database query per row. Rows whose device is not found are
                            // dropped.
                            var dispositivo = db.Dispositivo.FirstOrDefault(d => d.id_local == item.DispositivoIdLocal);
                            if (dispositivo != null)
                            {
                                bool pertenceAoTipo = false;

                                switch (_ownerFilter)
                                {
                                    case "Visitante":
                                        // A device with only an authorization matches both
                                        // "Visitante" and "Autorizacao"; "Autorizacao" also needs
                                        // no visitor id.
                                        pertenceAoTipo = dispositivo.visitante_id_local.HasValue || dispositivo.autorizacao_acesso_id_local.HasValue;
                                        break;
                                    case "Autorizacao":
                                        pertenceAoTipo = dispositivo.autorizacao_acesso_id_local.HasValue && !dispositivo.visitante_id_local.HasValue;
                                        break;
                                    case "Veiculo":
                                        // A morador with a vehicle but no person counts as
                                        // "Veiculo"; one with a person counts as "Morador", even
                                        // if a vehicle id is also set.
                                        pertenceAoTipo = dispositivo.morador != null && dispositivo.morador.veiculo_id_local.HasValue && 
                                                       !dispositivo.morador.pessoa_id_local.HasValue;
                                        break;
                                    case "Morador":
                                        pertenceAoTipo = dispositivo.morador != null && dispositivo.morador.pessoa_id_local.HasValue;
                                        break;
                                }

                                // An owner value that no case handles leaves this false, so that
                                // filter removes every row.
                                if (pertenceAoTipo)
                                {
                                    idsParaManter.Add(item.DispositivoIdLocal);
                                }
                            }
                        }

                        // Keeps rows by device id, so every row sharing a kept id survives.
                        query = listaFiltrada.Where(x => idsParaManter.Contains(x.DispositivoIdLocal));
                    }
                }

                // The page index is not reset here; if the list shrank, UpdateModuloPagination
                // clamps it.
                UpdateModuloPagination(query);
                UpdateFilterButtonsVisual();
            }
            catch
            {
            }
        }

        private void UpdateFilterButtonsVisual()
        {
            try
            {
                // Shows or hides the named underline Border; names missing from the XAML are
                // skipped.
                void SetUnderline(string name, bool visible)
                {
                    if (this.FindName(name) is Border b)
                        b.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                }

                // Exactly one underline is visible for the values 1, 2, 3 and null; any other
                // value hides all four.
                SetUnderline("underlineProcessing", _currentFilterStatus.HasValue && _currentFilterStatus.Value == 1);
                SetUnderline("underlineSuccess", _currentFilterStatus.HasValue && _currentFilterStatus.Value == 2);
                SetUnderline("underlineError", _currentFilterStatus.HasValue && _currentFilterStatus.Value == 3);
                SetUnderline("underlineAll", !_currentFilterStatus.HasValue);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each status button sets the shared filter and reapplies it, keeping the owner and
        /// operation filters and the page index.
        /// </summary>
        private void BtnProcessing_Click(object sender, RoutedEventArgs e)
        {
            _currentFilterStatus = 1; // PROCESSING
            ApplyModuloFilter(_currentFilterStatus);
        }

        private void BtnSuccess_Click(object sender, RoutedEventArgs e)
        {
            _currentFilterStatus = 2; // SUCCESS
            ApplyModuloFilter(_currentFilterStatus);
        }

        private void BtnError_Click(object sender, RoutedEventArgs e)
        {
            _currentFilterStatus = 3; // ERROR
            ApplyModuloFilter(_currentFilterStatus);
        }

        private void BtnAll_Click(object sender, RoutedEventArgs e)
        {
            _currentFilterStatus = null; // todos
            ApplyModuloFilter(_currentFilterStatus);
        }

        private void CbOwnerFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
            {
                // Uses the item's displayed text as the filter value; null content switches the
                // filter off.
                _ownerFilter = item.Content?.ToString() ?? "Todos";
                ApplyModuloFilter(_currentFilterStatus);
            }
        }

        private void CbOperacaoFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && cb.SelectedItem is ComboBoxItem item)
            {
                // The operation combo's text must match the labels from OperacaoDispositoLabel for
                // a row to pass.
                _operacaoFilter = item.Content?.ToString() ?? "Todas";
                ApplyModuloFilter(_currentFilterStatus);
            }
        }

        private void BtRefreshHistorico_Click(object sender, RoutedEventArgs e)
        {
            // Without a loaded module there is no id to query, so nothing starts.
            if (modulo == null)
            {
                MessageBoxPersonalizada.Show(this, "Módulo não carregado", "Atenção", "warning");
                return;
            }

            // disable button and start animation
            btRefreshHistorico.IsEnabled = false;

            try
            {
                // start a local DoubleAnimation on the rotate transform
                var anim = new System.Windows.Media.Animation.DoubleAnimation
                {
                    From = 0,
                    To = 360,
                    Duration = new Duration(TimeSpan.FromSeconds(1)),
                    RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
                };

                try
                {
                    // Runs on the UI thread, where Invoke executes the delegate at once.
                    Application.Current.Dispatcher.Invoke(() => {
                        try
                        {
                            if (_refreshHistoricoRotate != null)
                            {
                                _refreshHistoricoRotate.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, anim);
                            }
                            else
                            {
                                // Fallback when the transform could not be created in the
                                // constructor.
                                var sb = (System.Windows.Media.Animation.Storyboard)this.FindResource("RefreshHistoricoStoryboard");
                                sb.Begin(this, true);
                            }
                        }
                        catch
                        {
                            try { _refreshHistoricoRotate?.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, anim); } catch { }
                        }
                    });
                }
                catch { }

                // The query runs on a worker thread; every control access from it goes back
                // through the Dispatcher.
                System.Threading.Tasks.Task.Run(() =>
                {
                    List<HistoricoRow> lHist = null;

                    try
                    {
                        // modulo is read from the worker thread.
                        lHist = FetchHistoricoList(modulo.modulo);
                    }
                    catch (Exception ex)
                    {
                        // On failure lHist stays null, so the grid keeps its old rows and only the
                        // error is shown.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageBoxPersonalizada.Show(this, ex.Message, "Erro ao atualizar histórico", "error");
                        });
                    }
                    finally
                    {
                        // Runs after both success and failure, so the button is always re-enabled
                        // and the spinner always stopped.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                if (lHist != null)
                                    lvHistorico.ItemsSource = lHist;

                                // attempt to stop storyboard if used
                                var sb = (System.Windows.Media.Animation.Storyboard)this.FindResource("RefreshHistoricoStoryboard");
                                sb.Stop(this);
                            }
                            catch { }

                            // clear transform animation if any
                            try { _refreshHistoricoRotate?.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null); } catch { }

                            btRefreshHistorico.IsEnabled = true;
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached only if setting up the refresh itself throws; the same cleanup is done
                // here directly.
                try { _refreshHistoricoRotate?.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null); } catch { }
                btRefreshHistorico.IsEnabled = true;
                MessageBoxPersonalizada.Show(this, ex.Message, "Erro ao iniciar atualização", "error");
            }
        }
        /// <summary>
        /// Row bound in the receptors list; Id keeps the receptor key for the editor windows.
        /// </summary>
        public class ReceptorRow
        {
            public string Nome { get; set; }
            public string Tipo { get; set; }
            public int Receptor { get; set; }
            public bool BoolAtivo { get; set; }
            /// <summary>
            /// Display text for the active flag.
            /// </summary>
            public string Ativo
            {
                get
                {
                    return BoolAtivo ? "Ativo" : "Inativo";
                }
            }
            public int Id { get; set; }
        }

        /// <summary>
        /// History row; Status keeps the raw stored int.
        /// </summary>
        public class HistoricoRow
        {
            public int Status { get; set; }
            public DateTime data { get; set; }
        }

        /// <summary>
        /// One row of the credential sync grid. operacao holds the display label, not the stored
        /// code, and Tipo holds the label from TipoDispositoLabel.
        /// </summary>
        public class SincView
        {
            public int DispositivoIdLocal { get; set; }
            public DispositivoStatusEscrita Status { get; set; }
            public string Identificador { get; set; }
            public string Tipo { get; set; }
            public int Tentativas { get; set; }
            public string operacao { get; set; }
        }

        /// <summary>
        /// Row bound in the outputs list; Id keeps the output key for the editor windows.
        /// </summary>
        public class SaidaRow
        {
            public string Receptor { get; set; }
            public string Saida { get; set; }
            public int Numero { get; set; }
            public string DirecaoSigla { get; set; }
            /// <summary>
            /// Maps the stored direction letter to its label; any other value, including null,
            /// gives an empty string.
            /// </summary>
            public string Direcao
            {
                get
                {
                    switch (DirecaoSigla)
                    {
                        case "A":
                            return "Ambos";
                        case "S":
                            return "Saída";
                        case "E":
                            return "Entrada";
                        default:
                            return "";
                    }
                }
            }
            public string Correspondencia { get; set; }
            public bool BoolAtivo { get; set; }
            /// <summary>
            /// Display text for the active flag, with different words from ReceptorRow.Ativo.
            /// </summary>
            public string Ativo
            {
                get
                {
                    return BoolAtivo ? "Sim" : "Não";
                }
            }
            public int Id { get; set; }
        }

        private void btUsuario_click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the sync row it sits in.
            var moduloClick = (sender as FrameworkElement)?.DataContext as SincView;
            if (moduloClick == null) return;

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                Window window = null;
                var dispositivo = db.Dispositivo.FirstOrDefault(x => x.id_local == moduloClick.DispositivoIdLocal);

                if (dispositivo == null) return;

                // The order of these tests decides which editor opens. A morador with both a
                // person and a vehicle opens NovoMorador; a device matching no branch opens
                // nothing.
                if (dispositivo.morador_id_local != null && dispositivo.morador != null && dispositivo.morador.pessoa_id_local != null)
                {
                    window = new NovoMorador(dispositivo.morador_id_local);
                }
                else if (dispositivo.morador_id_local != null && dispositivo.morador != null && dispositivo.morador.veiculo_id_local != null)
                {
                    window = new NovoVeiculo(dispositivo.morador_id_local);
                }
                else if (dispositivo.morador_id_local == null && (dispositivo.visitante_id_local != null || dispositivo.autorizacao_acesso_id_local != null))
                {
                    // Reached only when no morador is set; either id may be null.
                    window = new NovoVisitante(dispositivo.visitante_id_local, dispositivo.autorizacao_acesso_id_local);
                }

                if (window != null)
                {
                    window.Owner = Application.Current.MainWindow;
                    // Opened modeless with Show, unlike the ShowDialog calls for the receptor and
                    // output editors.
                    window.Show();
                }
            }
        }

        private void tcModuloStatus_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Evita execução para eventos vindos de controles filhos
            if (e.Source != tcModuloStatus)
                return;

            // History is queried again every time its tab is selected.
            if (tabHistorico.IsSelected && modulo != null)
            {
                CarregarHistorico(modulo.modulo);
            }

            if (tabSincronismoCredencial.IsSelected)
            {
                // Loads once at once so the tab isn't empty until the first tick, then reloads
                // every two seconds.
                CarregarSincronismoCredencial(_moduloIdLocal);
                _timerSincronismo?.Start();
            }
            else
            {
                // Any other tab stops the timer, so no sync queries run in the background.
                _timerSincronismo?.Stop();
            }
        }

        /// <summary>
        /// Reads the write state of every credential queued for this module, counts each state and shows the rows
        /// of the selected filters.
        /// </summary>
        private void CarregarSincronismoCredencial(int moduloIdLocal)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // The query runs on the database up to ToList. The label helpers are C# methods,
                // so they are applied in memory after ToList. Identificador falls back to serial
                // when serial_exibicao is null.
                _moduloList = db.DispositivoModulo.Where(x => x.modulo_id == moduloIdLocal)
                    .Join(db.Dispositivo, dm => dm.dispositivo_id_local, d => d.id_local, (dm, d) => new
                    {
                        d.id_local,
                        dm.status,
                        identificador = d.serial_exibicao ?? d.serial,
                        d.tipo_id,
                        dm.numero_tentativas,
                        dm.ultima_operacao
                    }).ToList()
                    .Select(x => new SincView
                    {
                        DispositivoIdLocal = x.id_local,
                        Status = (DispositivoStatusEscrita)x.status,
                        Identificador = x.identificador,
                        Tipo = TipoDispositoLabel(x.tipo_id),
                        Tentativas = x.numero_tentativas,
                        operacao = OperacaoDispositoLabel(x.ultima_operacao)
                    }).ToList();
            }

            // The counters cover the whole list and ignore the current filters.
            tbCountProcessing.Text = _moduloList.Count(x => x.Status == DispositivoStatusEscrita.PROCESSANDO).ToString();
            tbCountSuccess.Text = _moduloList.Count(x => x.Status == DispositivoStatusEscrita.SUCESSO).ToString();
            tbCountError.Text = _moduloList.Count(x => x.Status == DispositivoStatusEscrita.ERRO).ToString();
            tbCountTotal.Text = _moduloList.Count.ToString();
            // Reapplies the current filters and page to the fresh list, so a timer reload keeps
            // the user's view.
            ApplyModuloFilter(_currentFilterStatus);
        }

        private void TimerSincronismo_Tick(object sender, EventArgs e)
        {
            // Covers a tick that fires after the tab changes but before the timer is stopped.
            if (!tabSincronismoCredencial.IsSelected)
                return;
            if (_carregandoSincronismo)
                return;
            try
            {
                _carregandoSincronismo = true;
                CarregarSincronismoCredencial(_moduloIdLocal);
            }
            finally
            {
                // Cleared in finally, so a failed reload does not block later ticks.
                _carregandoSincronismo = false;
            }
        }

        /// <summary>
        /// Maps a device type code to its label; 3 and 4 share "Cartão", and unknown codes give
        /// null, which leaves the Tipo column empty.
        /// </summary>
        private string TipoDispositoLabel(int value)
        {
            switch (value)
            {
                case 3:
                case 4:
                    return "Cartão";
                case 5:
                    return "Biometria";
                case 1:
                    return "Controle TX";
                case 11:
                    return "Facial";
                case 7:
                    return "Senha";
                case 6:
                    return "Tag Passiva";
                case 2:
                    return "Tag Ativo";
                case 8:
                    return "QR code";
                case 9:
                    return "Placa";
                case 14:
                    return "Atalho";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps the stored operation letter to its label; any other value, including null, gives
        /// null.
        /// </summary>
        private string OperacaoDispositoLabel(string operacao)
        {
            switch (operacao)
            {
                case "I":
                    return "Inserir";
                case "U":
                    return "Alterar";
                case "D":
                    return "Deletar";
                default:
                    return null;
            }
        }
    }
}
