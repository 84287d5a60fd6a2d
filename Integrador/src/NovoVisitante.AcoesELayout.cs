/*
 * Handles the actions of the visitor window and builds its whole control tree in code.
 * InitializeComponent creates every control, wires each handler in this file, registers the
 * "cmAcoes" context menu that btAcoes_Click later opens, and binds the required fields to a
 * VisitanteForm data context with validation rules. The blacklist and delete actions confirm with
 * the user, then each opens its own short-lived IntegradorDbContext. Each changed row is stamped
 * with dt_update = now and sincronizado = false. Afterwards the action raises VisitanteCadastrado,
 * and some also push device changes through DispositivoController and IntegradorHub. Visitante,
 * Dispositivo, destinoSelecionado and listModulosIdsExtras are state shared with the rest of the
 * window.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Controller;
using Integrador.Utility;
using Integrador.View;
using Integrador.View.Control;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Window = System.Windows.Window;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using Visitante = MiveMex.DB.Model.Visitante;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{
    public partial class NovoVisitante : Window
    {
        #region Cadastro de visitantes
        /// <summary>
        /// Filters typed characters in the name box: with document type "pr" anything is accepted;
        /// otherwise setting Handled rejects the input whenever Util.SomenteLetras is false for the
        /// typed text.
        /// </summary>
        private void tbNome_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (cbTipoDocumento.SelectedValue?.ToString() == "pr")
            {
                return;
            }

            e.Handled = !Util.SomenteLetras(e.Text);
        }
        private void tbNome_KeyDown(object sender, KeyEventArgs e)
        {
            // Typed text passes through PreviewTextInput, but Ctrl+V does not, so a pasted value
            // is checked here and blocked as a whole if any character is not a letter, unless the
            // document type is "pr".
            if (cbTipoDocumento.SelectedValue?.ToString() == "pr")
            {
                return;
            }

            // The bitmask test is true whenever Control is held, so Ctrl+Shift+V is checked the
            // same way as Ctrl+V.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Key == Key.V)
                {
                    if (!Util.SomenteLetras(Clipboard.GetText()))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens NovaVisita modally for the current visitor; ShowDialog blocks this handler until
        /// that window closes.
        /// </summary>
        private void btCadastrarVisitas_Click(object sender, RoutedEventArgs e)
        {
            View.NovaVisita novaVisita = new View.NovaVisita(Visitante, false)
                { Owner = this };
            novaVisita.ShowDialog();

        }


        #region botao de acoes
        private void btAcoes_Click(object sender, RoutedEventArgs e)
        {
            // The menu is looked up by key, so InitializeComponent must have registered "cmAcoes"
            // before this runs; setting PlacementTarget makes the menu open at the clicked button.
            System.Windows.Controls.ContextMenu contextMenu = this.FindResource("cmAcoes") as System.Windows.Controls.ContextMenu;

            contextMenu.PlacementTarget = sender as System.Windows.Controls.Button;

            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Disables "Encerrar acesso" for two seconds; the await resumes on the UI thread, so
        /// re-enabling the button there is allowed.
        /// </summary>
        private async Task BloquearEncerrarAcessoTemporariamente()
        {
            btEncerrarAcesso.IsEnabled = false;
            await Task.Delay(2000);
            btEncerrarAcesso.IsEnabled = true;
        }
        #endregion

        #region adicionar e removera lista negra
        private void BotaoAddListaNegra_Click(object sender, RoutedEventArgs e)
        {
            AdicionarListaNegra();
        }

        private void BotaoExcluirListaNegra_Click(object sender, RoutedEventArgs e)
        {
            RemoverListaNegra();
        }

        /// <summary>
        /// Loads every device of the visitor, active or not. With escrever true, each device moves
        /// to the blacklist group, is marked unsynced and loses pre_cadastrado. With false, only
        /// pre_cadastrado is cleared and the group is left as it is. Each row is saved before the
        /// controller and hub run, because they receive only id_local.
        /// </summary>
        private void EscreverDispListaNegra(bool escrever)
        {
            using (IntegradorDbContext _dbContext = new IntegradorDbContext())
            using (DispositivoModuloRepository _dispositivoRepository = new DispositivoModuloRepository(_dbContext))
            {
                List<Dispositivo> dispositivos = _dbContext.Dispositivo.Where(x=> x.visitante_id_local == Visitante.id_local).ToList();

                foreach (var dispositivo in dispositivos)
                {
                    if (escrever)
                    {
                        dispositivo.grupo_id = GlobalVariables.GRUPO_LISTA_NEGRA_ID;
                        dispositivo.dt_update = DateTime.Now;
                        dispositivo.sincronizado = false;
                        dispositivo.pre_cadastrado = false;

                        _dbContext.SaveChanges();
                    }
                    else
                    {
                        dispositivo.pre_cadastrado = false;
                        _dbContext.SaveChanges();
                    }


                    // Module management receives the inverse flag: false when blacklisting, true
                    // when removing from the blacklist.
                    DispositivoController.GerenciarDispositivoModulo(dispositivo.id_local, !escrever);
                    IntegradorHub.EscreverDispositivo(dispositivo.id_local);

                }
            }
        }

        /// <summary>
        /// Confirms, logs who blacklisted whom, registers the exit and saves the form. The visitor
        /// type and the devices change only when SalvarRegistroVisitante succeeds, but the event,
        /// the status reload and Close happen in either case.
        /// </summary>
        private void AdicionarListaNegra()
        {
            if (MessageBoxPersonalizada.Show(this, "Enviar registro para a lista negra?", "Atenção", "warning", "YesNo") != MessageBoxResult.Yes)
            {
                return;
            }

            LogManager.Add(ModuloTipo.IntegradorGuarita, Util.GetIPMachine(), LogTipo.SystemAction, "Registro de lista negra - " + GlobalVariables.PessoaLogada.nome + " adicionou o visitante " +
                tbNome.Text + " com documento " + tbDocumento.Text + " a lista negra.");

            RegistrarSaida();

            if (SalvarRegistroVisitante(false))
            {
                //Adicionar na lista negra
                using (IntegradorDbContext _dbContext = new IntegradorDbContext())
                {

                    Visitante visitante = _dbContext.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
                    visitante.visitante_tipo_id = GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID;
                    visitante.dt_update = DateTime.Now;
                    visitante.sincronizado = false;
                
                    _dbContext.SaveChanges();
                }
                    EscreverDispListaNegra(escrever: true);
            }

            VisitanteCadastrado?.Invoke();

            // The status reload runs on the thread pool and is not awaited, so the window closes
            // without waiting for it.
            Task.Factory.StartNew(() => { IntegradorHub.CarregarStatusVisitantes(); });

            this.Close();
        }

        /// <summary>
        /// Clears visitante_tipo_id to take the visitor off the blacklist, then only clears
        /// pre_cadastrado on the devices. Unlike adding, it keeps the window open and starts no
        /// status reload.
        /// </summary>
        private void RemoverListaNegra()
        {
            if (MessageBoxPersonalizada.Show(this, "Remover registro da lista negra?", "Atenção", "warning", "YesNo") != MessageBoxResult.Yes)
            {
                return;
            }

            using (IntegradorDbContext _dbContext = new IntegradorDbContext())
            {

                Visitante visitante = _dbContext.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
                visitante.visitante_tipo_id = null;
                visitante.dt_update = DateTime.Now;
                visitante.sincronizado = false;

                _dbContext.SaveChanges();                
            }
            EscreverDispListaNegra(escrever: false);
            VisitanteCadastrado?.Invoke();
        }
        #endregion

        /// <summary>
        /// "Excluir" of the actions menu: deactivates the visitor, which must have no active credential left.
        /// </summary>
        private void BtExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (Visitante == null)
                return;
            if (MessageBoxPersonalizada.Show(this, string.Format("Apagar visitante \"{0}\"?", Visitante.nome), "Atenção", "warning", "YesNo") != MessageBoxResult.Yes)
                return;

            using (IntegradorDbContext _dbContext = new IntegradorDbContext())
            {
                // Any active device blocks the deletion; inactive devices do not count.
                if (_dbContext.Dispositivo.Any(x => x.visitante_id_local == Visitante.id_local && x.ativo))
                {
                    MessageBoxPersonalizada.Show(this, "Esse visitante possui credenciais cadastradas. \nPara confirmar a exclusão, remova as credenciais", "Atenção", "warning", "OK");
                    return;
                }

                Visitante visitante = _dbContext.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
                if (visitante == null)
                    return;
                // The deletion is soft: the row stays, with ativo false, and is marked for
                // synchronization.
                visitante.ativo = false;
                visitante.dt_update = DateTime.Now;
                visitante.sincronizado = false;
                _dbContext.SaveChanges();
            }
            VisitanteCadastrado?.Invoke();
            Close();
        }

        private void cbCondominio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only when the multi-condominium list has items; for null or empty it does
            // nothing. cbDestino and listaBuscaDestino are passed by ref, so the helper may
            // replace them.
            if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
            {
                VisitanteHelper.BuscarDestinoDaOcorrencia(ref cbDestino, this.IsLoaded, ref listaBuscaDestino, Util.GetCondominioSelecionado(cbCondominio));
                cbDestino.Focus();
            }
        }

        private void tbPlaca_LostFocus(object sender, RoutedEventArgs e)
        {
            // Device type 9 uses the plate as its serial, so leaving the plate field copies it
            // into the credential; nothing is copied if no device type is selected.
            if (credencialControl.cbTipoDispositivo.SelectedValue != null &&
                int.Parse(credencialControl.cbTipoDispositivo.SelectedValue.ToString()) == 9)
            {
                credencialControl.tbSerial.Text = tbPlaca.Text;
            }
        }

        /// <summary>
        /// Marks the plate field with a 2-pixel red border and shows the error; the border is not
        /// reset here.
        /// </summary>
        public void MostrarMensagemErroPlaca()
        {
            bdPlaca.BorderThickness = new Thickness(2);
            bdPlaca.BorderBrush = Brushes.Red;
            MessageBoxPersonalizada.Show(this, "Informe a placa", "Erro", "error", "OK");
        }
        #endregion

        #region Grupo de acesso
        /// <summary>
        /// Reads the selected visitor type and stops if none is chosen. It looks up that type's
        /// group for the current condominium, getting the default when no row matches. Then it
        /// opens DetalheErroDispositivo with the current device id, that group and the current
        /// extra modules. The dialog runs modally inside the using block, so the context stays open
        /// while it is shown.
        /// </summary>
        private void btGrupoPersonalizar_Click(object sender, RoutedEventArgs e)
        {

            using (IntegradorDbContext _dbContext = new IntegradorDbContext())
            {
                var cbTipoVisitante = this.cbTipoVisitante.SelectedValue?.ToString();
                if (String.IsNullOrEmpty(cbTipoVisitante))
                {
                    return;
                }
                var tipoSelecionadoInt = int.Parse(cbTipoVisitante);
                var grupoSelecionadoId = _dbContext.VisitanteTipo.Where(x => x.visitante_tipo == tipoSelecionadoInt && x.condominio_id == GlobalVariables.ID_CONDOMINIO).Select(x => x.grupo).FirstOrDefault();

                DetalheErroDispositivo detalhe = new DetalheErroDispositivo(Dispositivo?.id_local, true, null, grupoSelecionadoId, listModulosIdsExtras, true);
                // Subscribing before ShowDialog lets the dialog report the chosen module ids while
                // it is open.
                detalhe.acessoExtraAdicionado += DispositivoStatus_acessoExtraAdicionado;
                detalhe.Owner = this;
                detalhe.ShowDialog();
            }

        }

        /// <summary>
        /// Replaces the extra module list wholesale rather than merging with the previous
        /// selection.
        /// </summary>
        private void DispositivoStatus_acessoExtraAdicionado(List<int> listModuloId)
        {
            listModulosIdsExtras = listModuloId;
        }
        #endregion

        private void tcVeiculoEvento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from the events ListView inside the tab, so only
            // events raised by a TabControl are considered; events reload every time the Eventos
            // tab is selected.
            if ((e.Source as System.Windows.Controls.TabControl)?.SelectedItem is TabItem source && source.Name == "TabItemEvento")
            {
                CarregarLvEventos(Visitante?.id_local, Autorizacao?.id_local);
            }
        }

        private void btConcultaConvidados_Click(object sender, RoutedEventArgs e)
        {
            // A destination is needed, either chosen now or the unit of the visitor's last visit;
            // with neither, a warning is shown instead.
            if (destinoSelecionado?.Unidade == null && Visitante?.ultima_visita_unidade_id == null)
            {
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Selecione um destino", "Atenção", "warning", "OK");
                return;
            }

            var visitante = Visitante ?? new Visitante();

            bool visitaCarro = true;

            // A selected value "3" yields 3; a missing or non-numeric value yields null rather
            // than throwing.
            int? visitanteTipo = int.TryParse(cbTipoVisitante.SelectedValue?.ToString(), out var tipo) ? (int?)tipo : null;
            View.NovaVisita novaVisita = new View.NovaVisita(visitante, visitaCarro, visitanteTipo, destinoSelecionado?.Unidade) { Owner = this };            
            novaVisita.ShowDialog();
        }

        public class ImpressoraRow
        {
            public int ModuloId { get; set; }
            public string Nome { get; set; }
        }

        #region Layout
        // The window's controls, built by InitializeComponent below.
        internal Grid gHeader;
        internal TextBlock titulo, tbTipoH, tbStatusH, tbPeriodoHTitulo, tbPeriodoH, infoIcon, labelAnotacaoPortaria, labelAutorizadoPor,
            labelObservacaoMorador, emptyStateDestinos, emptyState, tbMensagemErro, tbEncerrarAcesso;
        internal Button CloseButton, btHorariosH, NovaFoto, btUpload, AumentaFoto, btGrupoPersonalizar, btConcultaConvidados, btContatos,
            btAcoes, btSalvar, btCadastrarVisitas, btEncerrarAcesso, btRegistrarAcesso, btMarcarSaida;
        /// <summary>
        /// bdPlaca wraps the plate box so MostrarMensagemErroPlaca can colour its border.
        /// </summary>
        internal Border fundoHorariosH, fundoNovaFoto, fundoNovoUpload, fundoAumenta, bgContatos, bdPlaca;
        internal ImageBrush imFoto;
        internal ComboBox cbTipoDocumento, cbEstado, cbPais, cbTipoVisitante, cbEstadoEnd, cbCondominio;
        internal Xceed.Wpf.Toolkit.MaskedTextBox tbDocumento, tbTelefone, mtbDataNascimento, tbPlaca;
        internal RichTextBox tbInfoTipo;
        internal Popup PopInfo;
        internal TextBox tbNome, tbEmpresa, tbEmail, tbAnotacaoPortaria, tbInterfonar, tbEndereco, tbNumero, tbComplementoEndereco, tbBairro,
            tbCep, tbCidade, tbComplemento1, tbComplemento2, tbAutorizadoPor, tbObservacaoMorador, tbMarcaModelo, tbVeiculoCor;
        internal RadioButton rbDestAtivas, rbDestEncerradas, rbDestTodos;
        internal GridView gvDestinos;
        internal ListView lvDestinos, lvEventoVisitante;
        internal Image gifAguardeDestinos, gifAguarde;
        internal TabItem TabItemDestinos, TabItemVeiculo, TabItemEvento;
        internal TabControl tcVeiculoEvento;
        internal StackPanel spCondominio, spMensagemErro, spBotoes;
        internal ComboBoxBusca cbDestino;
        /// <summary>
        /// tbPlaca_LostFocus reads this control's device type and writes its serial field.
        /// </summary>
        internal CredencialControl credencialControl;

        /// <summary>
        /// Builds the window in code and must run before any handler that uses these fields or the
        /// "cmAcoes" resource. Controls are created and wired section by section, then nested
        /// through CriarPainel and CriarCampo, whose argument order fixes the on-screen order. The
        /// DataContext is set before the bindings are made, and the scrollable Content is assigned
        /// last.
        /// </summary>
        public void InitializeComponent()
        {
            Closing += Window_Closing;

            ContextMenu cmAcoes = new ContextMenu();
            MenuItem miAdicionarListaNegra = new MenuItem { Name = "BotaoAddListaNegra", Header = "Enviar para a lista negra" };
            miAdicionarListaNegra.Click += BotaoAddListaNegra_Click;
            MenuItem miRemoverListaNegra = new MenuItem { Name = "BotaoExcluirListaNegra", Header = "Remover da lista negra" };
            miRemoverListaNegra.Click += BotaoExcluirListaNegra_Click;
            MenuItem miExcluir = new MenuItem { Name = "btExcluir", Header = "Excluir" };
            miExcluir.Click += BtExcluir_Click;
            cmAcoes.Items.Add(miAdicionarListaNegra);
            cmAcoes.Items.Add(miRemoverListaNegra);
            cmAcoes.Items.Add(miExcluir);
            Resources.Add("cmAcoes", cmAcoes);

            // Cabeçalho
            tbTipoH = new TextBlock();
            tbStatusH = new TextBlock();
            tbPeriodoHTitulo = new TextBlock { Text = "Período:" };
            tbPeriodoH = new TextBlock();
            btHorariosH = new Button { Content = "Horários" };
            btHorariosH.Click += BtHorariosH_Click;
            fundoHorariosH = new Border { Child = btHorariosH };
            titulo = new TextBlock { FontSize = 18 };
            CloseButton = new Button { Content = "X" };
            gHeader = new Grid();
            gHeader.Children.Add(CriarPainel(Orientation.Horizontal, titulo, tbTipoH, tbStatusH, tbPeriodoHTitulo, tbPeriodoH, fundoHorariosH, CloseButton));

            // Foto
            imFoto = new ImageBrush { Stretch = Stretch.UniformToFill };
            Border bdFoto = new Border { Width = 150, Height = 150, Background = imFoto };
            this.NovaFoto = new Button { Content = "Nova foto" };
            this.NovaFoto.Click += NovaFoto_Click;
            fundoNovaFoto = new Border { Child = this.NovaFoto };
            btUpload = new Button { Content = "Upload" };
            btUpload.Click += BtUpload_Click;
            fundoNovoUpload = new Border { Child = btUpload };
            AumentaFoto = new Button { Content = "Ampliar" };
            AumentaFoto.Click += AumentaFoto_Click;
            fundoAumenta = new Border { Child = AumentaFoto };
            StackPanel spFoto = CriarPainel(Orientation.Vertical, bdFoto, CriarPainel(Orientation.Horizontal, fundoNovaFoto, fundoNovoUpload, fundoAumenta));

            // Dados pessoais
            cbTipoDocumento = new ComboBox();
            cbTipoDocumento.SelectionChanged += CbTipoDocumento_SelectionChanged;
            tbDocumento = new Xceed.Wpf.Toolkit.MaskedTextBox();
            tbDocumento.PreviewMouseDown += TbDocumento_PreviewMouseDown;
            tbDocumento.LostFocus += TbDocumento_LostFocus;
            tbDocumento.TextChanged += TbDocumento_TextChanged;
            cbEstado = new ComboBox();
            cbEstado.SelectionChanged += CbEstado_SelectionChanged;
            cbPais = new ComboBox();
            cbPais.SelectionChanged += cbPais_SelectionChanged;
            infoIcon = new TextBlock { Text = "?" };
            infoIcon.MouseEnter += TextBlock_MouseEnter;
            infoIcon.MouseLeave += TextBlock_MouseLeave;
            tbInfoTipo = new RichTextBox { IsReadOnly = true };
            PopInfo = new Popup { Child = tbInfoTipo, PlacementTarget = infoIcon };
            cbTipoVisitante = new ComboBox();
            cbTipoVisitante.SelectionChanged += CbTipoVisitante_SelectionChanged;
            cbTipoVisitante.LostFocus += cbTipoVisitante_LostFocus;
            btGrupoPersonalizar = new Button { Content = "Personalizar grupo" };
            btGrupoPersonalizar.Click += btGrupoPersonalizar_Click;
            tbNome = new TextBox();
            tbNome.PreviewTextInput += tbNome_PreviewTextInput;
            tbNome.PreviewKeyDown += tbNome_KeyDown;
            tbEmpresa = new TextBox();
            tbTelefone = new Xceed.Wpf.Toolkit.MaskedTextBox();
            tbTelefone.PreviewMouseDown += TbTelefone_PreviewMouseDown;
            tbEmail = new TextBox();
            mtbDataNascimento = new Xceed.Wpf.Toolkit.MaskedTextBox();
            mtbDataNascimento.PreviewMouseDown += MtbDataNascimento_PreviewMouseDown;
            labelAnotacaoPortaria = new TextBlock { Text = "Anotação da portaria" };
            tbAnotacaoPortaria = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            tbInterfonar = new TextBox();

            TabItem tabDados = new TabItem
            {
                Header = "Dados",
                Content = CriarPainel(Orientation.Vertical,
                    CriarCampo("Tipo de documento", cbTipoDocumento),
                    CriarCampo("Documento", tbDocumento),
                    CriarCampo("Estado", cbEstado),
                    CriarCampo("País", cbPais),
                    CriarPainel(Orientation.Horizontal, new TextBlock { Text = "Tipo de visitante" }, infoIcon, PopInfo),
                    CriarPainel(Orientation.Horizontal, cbTipoVisitante, btGrupoPersonalizar),
                    CriarCampo("Nome", tbNome),
                    CriarCampo("Empresa", tbEmpresa),
                    CriarCampo("Telefone", tbTelefone),
                    CriarCampo("E-mail", tbEmail),
                    CriarCampo("Data de nascimento", mtbDataNascimento),
                    labelAnotacaoPortaria,
                    tbAnotacaoPortaria,
                    CriarCampo("Interfonar", tbInterfonar))
            };

            // Endereço
            tbEndereco = new TextBox();
            tbNumero = new TextBox();
            tbNumero.PreviewTextInput += new TextCompositionEventHandler(PreviewTextInput);
            DataObject.AddPastingHandler(tbNumero, TextBoxPasting);
            tbComplementoEndereco = new TextBox();
            tbBairro = new TextBox();
            tbCep = new TextBox();
            cbEstadoEnd = new ComboBox();
            cbEstadoEnd.SelectionChanged += CbEstadoVisitante_SelectionChanged;
            tbCidade = new TextBox();
            tbComplemento1 = new TextBox();
            tbComplemento2 = new TextBox();

            TabItem tabEndereco = new TabItem
            {
                Header = "Endereço",
                Content = CriarPainel(Orientation.Vertical,
                    CriarCampo("Endereço", tbEndereco),
                    CriarCampo("Número", tbNumero),
                    CriarCampo("Complemento", tbComplementoEndereco),
                    CriarCampo("Bairro", tbBairro),
                    CriarCampo("CEP", tbCep),
                    CriarCampo("Estado", cbEstadoEnd),
                    CriarCampo("Cidade", tbCidade),
                    CriarCampo("Complemento 1", tbComplemento1),
                    CriarCampo("Complemento 2", tbComplemento2))
            };

            // Destinos
            rbDestAtivas = new RadioButton { Content = "Ativas", GroupName = "FiltroDestinos" };
            rbDestAtivas.Click += RbDestinosFilter_Click;
            rbDestEncerradas = new RadioButton { Content = "Encerradas", GroupName = "FiltroDestinos" };
            rbDestEncerradas.Click += RbDestinosFilter_Click;
            rbDestTodos = new RadioButton { Content = "Todos", GroupName = "FiltroDestinos" };
            rbDestTodos.Click += RbDestinosFilter_Click;

            FrameworkElementFactory btExcluirDestino = new FrameworkElementFactory(typeof(Button));
            btExcluirDestino.SetValue(ContentControl.ContentProperty, "Excluir");
            btExcluirDestino.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(BtExcluirDestino_Click));
            gvDestinos = new GridView();
            gvDestinos.Columns.Add(new GridViewColumn { CellTemplate = new DataTemplate { VisualTree = btExcluirDestino } });
            lvDestinos = new ListView { View = gvDestinos };
            emptyStateDestinos = new TextBlock { Text = "Nenhum destino encontrado" };
            gifAguardeDestinos = new Image();
            Grid gdDestinos = new Grid();
            gdDestinos.Children.Add(lvDestinos);
            gdDestinos.Children.Add(emptyStateDestinos);
            gdDestinos.Children.Add(gifAguardeDestinos);

            TabItemDestinos = new TabItem
            {
                Name = "TabItemDestinos",
                Header = "Destinos",
                Content = CriarPainel(Orientation.Vertical,
                    CriarPainel(Orientation.Horizontal, rbDestAtivas, rbDestEncerradas, rbDestTodos),
                    gdDestinos)
            };

            TabControl tcVisitante = new TabControl();
            tcVisitante.SelectionChanged += TabControlVisitante_SelectionChanged;
            tcVisitante.Items.Add(tabDados);
            tcVisitante.Items.Add(tabEndereco);
            tcVisitante.Items.Add(TabItemDestinos);

            // Destino da visita
            cbCondominio = new ComboBox();
            cbCondominio.SelectionChanged += cbCondominio_SelectionChanged;
            spCondominio = CriarCampo("Condomínio", cbCondominio);
            cbDestino = new ComboBoxBusca { IsEditable = true };
            cbDestino.SelectionChanged += CbDestino_SelectionChanged;
            cbDestino.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(cbDestino_TextChanged));
            btConcultaConvidados = new Button { Content = "Convidados" };
            btConcultaConvidados.Click += btConcultaConvidados_Click;
            btContatos = new Button { Content = "Contatos" };
            btContatos.Click += BtContatos_Click;
            bgContatos = new Border { Child = CriarPainel(Orientation.Horizontal, btConcultaConvidados, btContatos) };
            labelAutorizadoPor = new TextBlock { Text = "Autorizado por" };
            tbAutorizadoPor = new TextBox();
            labelObservacaoMorador = new TextBlock { Text = "Observação do morador" };
            tbObservacaoMorador = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };

            credencialControl = new CredencialControl();

            // Veículo e eventos
            tbMarcaModelo = new TextBox();
            tbPlaca = new Xceed.Wpf.Toolkit.MaskedTextBox();
            tbPlaca.PreviewMouseDown += TbPlaca_PreviewMouseDown;
            tbPlaca.LostFocus += tbPlaca_LostFocus;
            bdPlaca = new Border { Child = tbPlaca };
            tbVeiculoCor = new TextBox();
            TabItemVeiculo = new TabItem
            {
                Name = "TabItemVeiculo",
                Header = "Veículo",
                Content = CriarPainel(Orientation.Vertical,
                    CriarCampo("Marca/Modelo", tbMarcaModelo),
                    CriarCampo("Placa", bdPlaca),
                    CriarCampo("Cor", tbVeiculoCor))
            };

            Style estiloEvento = new Style(typeof(ListViewItem));
            estiloEvento.Setters.Add(new EventSetter(ListViewItem.MouseDoubleClickEvent, new MouseButtonEventHandler(HandleDoubleClick)));
            lvEventoVisitante = new ListView { ItemContainerStyle = estiloEvento };
            emptyState = new TextBlock { Text = "Nenhum evento encontrado" };
            gifAguarde = new Image();
            Grid gdEventos = new Grid();
            gdEventos.Children.Add(lvEventoVisitante);
            gdEventos.Children.Add(emptyState);
            gdEventos.Children.Add(gifAguarde);
            TabItemEvento = new TabItem { Name = "TabItemEvento", Header = "Eventos", Content = gdEventos };

            tcVeiculoEvento = new TabControl();
            tcVeiculoEvento.SelectionChanged += tcVeiculoEvento_SelectionChanged;
            tcVeiculoEvento.Items.Add(TabItemVeiculo);
            tcVeiculoEvento.Items.Add(TabItemEvento);

            // Mensagens e botões
            tbMensagemErro = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
            spMensagemErro = CriarPainel(Orientation.Horizontal, tbMensagemErro);

            btAcoes = new Button { Content = "Ações" };
            btAcoes.Click += btAcoes_Click;
            btSalvar = new Button { Content = "Salvar" };
            btSalvar.Click += BtSalvar_Click;
            btCadastrarVisitas = new Button { Content = "Cadastrar visitas" };
            btCadastrarVisitas.Click += btCadastrarVisitas_Click;
            tbEncerrarAcesso = new TextBlock { Text = "Encerrar acesso" };
            btEncerrarAcesso = new Button { Content = tbEncerrarAcesso };
            btEncerrarAcesso.Click += btEncerrarAcesso_Click;
            btRegistrarAcesso = new Button { Content = "Registrar acesso" };
            btRegistrarAcesso.Click += btRegistrarAcesso_Click;
            btMarcarSaida = new Button { Content = "Marcar saída" };
            btMarcarSaida.Click += BtMarcarSaida_Click;
            spBotoes = CriarPainel(Orientation.Horizontal, btAcoes, btSalvar, btCadastrarVisitas, btEncerrarAcesso, btRegistrarAcesso, btMarcarSaida);

            StackPanel conteudo = CriarPainel(Orientation.Vertical,
                gHeader,
                CriarPainel(Orientation.Horizontal, spFoto, tcVisitante),
                spCondominio,
                CriarCampo("Destino", cbDestino),
                bgContatos,
                labelAutorizadoPor,
                tbAutorizadoPor,
                labelObservacaoMorador,
                tbObservacaoMorador,
                credencialControl,
                tcVeiculoEvento,
                spMensagemErro,
                spBotoes);

            // The required fields are validated by the rules of their bindings to the form (Validation.Validate);
            // RemoverValidation* rebuild the last three without the rule when the condominium does not require them.
            DataContext = new VisitanteForm();
            Vincular(cbTipoDocumento, ComboBox.SelectedValueProperty, "DocumentoTipo", new StringRule());
            Vincular(tbDocumento, TextBox.TextProperty, "Documento", new StringRule());
            Vincular(cbTipoVisitante, ComboBox.SelectedValueProperty, "VisitanteTipo", new IntRule());
            Vincular(tbNome, TextBox.TextProperty, "Nome", new StringRule());
            Vincular(tbAnotacaoPortaria, TextBox.TextProperty, "Anotacao", new StringRule());
            Vincular(tbObservacaoMorador, TextBox.TextProperty, "Observacao", new StringRule());
            Vincular(tbAutorizadoPor, TextBox.TextProperty, "AutorizadoPor", new StringRule());

            Content = new ScrollViewer { Content = conteudo, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>
        /// The binding path is resolved against the window's DataContext; the attached rule runs
        /// each time the control's value is pushed to that source.
        /// </summary>
        private static void Vincular(FrameworkElement controle, DependencyProperty propriedade, string campo, ValidationRule regra)
        {
            Binding binding = new Binding(campo);
            binding.ValidationRules.Add(regra);
            controle.SetBinding(propriedade, binding);
        }

        /// <summary>
        /// Adds the elements in argument order, so the order of the call is the layout order; with
        /// no elements an empty panel is returned. Each element can have only one parent, so none
        /// may be passed twice.
        /// </summary>
        private static StackPanel CriarPainel(Orientation orientacao, params UIElement[] elementos)
        {
            StackPanel painel = new StackPanel { Orientation = orientacao };
            foreach (UIElement elemento in elementos)
            {
                painel.Children.Add(elemento);
            }
            return painel;
        }

        /// <summary>
        /// Stacks a caption TextBlock above the given control as one vertical field.
        /// </summary>
        private static StackPanel CriarCampo(string rotulo, UIElement controle)
        {
            return CriarPainel(Orientation.Vertical, new TextBlock { Text = rotulo }, controle);
        }
        #endregion

    }
}
