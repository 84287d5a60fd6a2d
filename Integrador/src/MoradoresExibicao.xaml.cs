/*
 * Lists the residents and vehicle records of the current condominium in a paged ListView, filtered
 * by the search boxes, the combo boxes and a block, unit or condominium picked in the tbPesquisa
 * search control. Each filter change ends in CarregarMoradores. It reads the control values on the
 * UI thread, runs the database query on a background task, keeps the full result in listaMoradores
 * and shows one page of PAGINA_TAMANHO rows. The text-change handlers restart timerBusca, so that
 * reload runs only once typing pauses. The paging buttons slice listaMoradores again without
 * touching the database, and a double-click or the row button opens the person or vehicle editor,
 * whose save event starts a fresh load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMexLibrary;
using MiveMexLibrary.Model;
using Morador = MiveMex.DB.Model.Morador;
using System.Threading;
using Integrador.Model;

namespace Integrador
{
    /// <summary>
    /// Interaction logic for MoradoresExibicao.xaml
    /// </summary>
    public partial class MoradoresExibicao : UserControl
    {
        /// <summary>
        /// One row of lvMoradores for a resident or vehicle record; every field except Linha1 and
        /// Linha2 comes from the query projection, and those two are filled afterwards from Bloco,
        /// Unidade and CondominioNome.
        /// </summary>
        public class MoradorRow
        {
            public int IdMorador { get; set; }
            public int IdUnidade { get; set; }
            public string Nome { get; set; }
            public string Tipo { get; set; }
            public string Bloco { get; set; }
            public string Unidade { get; set; }
            /// <summary>
            /// True when the record has a vehicle id; this decides the permission filtering,
            /// whether NovoVeiculo is the editor opened, and that Nome holds the vehicle
            /// description.
            /// </summary>
            public bool Veiculo { get; set; }
            public string CondominioNome { get; set; }
            public string Linha1 { get; set; }
            public string Linha2 { get; set; }
        }

        /// <summary>
        /// Full filtered and sorted result of the last load; the background task in
        /// CarregarMoradores writes it and the paging methods read it to show slices.
        /// </summary>
        private List<MoradorRow> listaMoradores;
        /// <summary>
        /// Zero-based page index; page n shows rows n*PAGINA_TAMANHO up to (n+1)*PAGINA_TAMANHO -
        /// 1.
        /// </summary>
        private int paginaAtual = 0;
        private int totalRegistros;

        private const int PAGINA_TAMANHO = 30;

        /// <summary>
        /// Ids set by GetRetornoControleBusca or cleared by LimparCamposMoradores; null means that
        /// filter is not applied.
        /// </summary>
        private int? blocoSelecionado = null, unidadeSelecionado = null, moradorSelecionado = null, condominioSelecionado = null;

        public event ControleBusca.LimparBuscaControleBusca limparBusca;

        /// <summary>
        /// Debounce timer for text searches: each keystroke turns it off and on again, which
        /// restarts the 100 ms count, so only a pause in typing reaches OnTimedEvent.
        /// </summary>
        private System.Timers.Timer timerBusca = new System.Timers.Timer() { Interval = 100 };

        /// <summary>
        /// Starts true, so any handler that reaches CarregarMoradores while InitializeComponent
        /// builds the controls returns at once; the constructor sets it false before the first real
        /// load.
        /// </summary>
        private bool _IsLoaded = true;

        public MoradoresExibicao()
        {
            InitializeComponent();
            timerBusca.Elapsed += OnTimedEvent;
            // Clearing this screen through the limparBusca event also clears the search control.
            limparBusca += tbPesquisa.LimparBuscaEventoInvocado;
            _IsLoaded = false;
            // Combos and labels are filled before the first query, so the initial load reads their
            // filled state.
            Carregar();
            CarregarMoradores();
        }

        public void Carregar()
        {
            // The combos are passed by ref and filled by Utility.Combo; CarregarDados then sets
            // the labels and DefinirFoco queues the focus.
            Utility.Combo.CarregarMoradorTipo(ref cbMoradorTipo);
            Utility.Combo.CarregarMoradorGrupo(ref cbMoradorGrupo);

            CarregarDados();
            DefinirFoco();
        }

        public void ArrumaTamanhoMoradores(ListView listView)
        {
            GridView gView = (GridView)listView.View;

            // The usable width leaves out the vertical scrollbar; while the list has not been laid
            // out, ActualWidth is 0, so this goes negative and the method leaves every column as
            // it is.
            var columnListaMoradoresWidthTotal = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            var colunaMorador = 0.40;

            if (columnListaMoradoresWidthTotal < 0)
            {
                return;
            }

            // Column 1 takes 40% of the usable width; for example, 1000 px usable gives 400 px.
            gView.Columns[1].Width = columnListaMoradoresWidthTotal * colunaMorador;

            // Column 0 gets what is left after a 45 px margin and the current ActualWidth of every
            // other column; for example, 1000 px usable with columns 1 and up summing 700 px gives
            // 255 px.
            var columnListaMoradoresWidthRestante = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            columnListaMoradoresWidthRestante -= 45;

            for (int i = 1; i < gView.Columns.Count; i++)
            {
                columnListaMoradoresWidthRestante -= gView.Columns[i].ActualWidth;
            }

            // When column 2 has no rendered width, another 34 px is held back.
            if (gView.Columns[2].ActualWidth == 0)
            {
                columnListaMoradoresWidthRestante -= 34;
            }

            // A negative remainder leaves column 0 at its current width.
            if (columnListaMoradoresWidthRestante < 0)
                return;

            gView.Columns[0].Width = columnListaMoradoresWidthRestante;
        }
        public void CarregarMoradores()
        {
            if (_IsLoaded)
            {
                return;
            }

            // Every load starts at the first page; the note before the paging call below relies on
            // this.
            paginaAtual = 0;

            // Control values and filter fields are copied into locals here, on the UI thread,
            // because the background task below must not read WPF controls.
            var condominioFiltroId = condominioSelecionado;

            var ativoMorador = cbAtivo.IsChecked.GetValueOrDefault();

            // The typed text has its accents removed before it is compared in lowercase against
            // the fields searched below.
            var nomeMorador = Utility.Util.RemoverAcentos(tbNomeDocumento.Text);
            var cartaoNumero = tbNumCartao.Text;
            var dentroDoCondominio = cbDentroCond.IsChecked.GetValueOrDefault();

            var moradorGrupo = cbMoradorGrupo.SelectedValue;
            var blocoMorador = blocoSelecionado;
            var unidadeMorador = unidadeSelecionado;
            var moradorTipo = cbMoradorTipo.SelectedValue;

            // The query runs off the UI thread, and every change it makes to lvMoradores and
            // emptyState goes through Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                // Stops a pending debounced search, since this load already uses the current text.
                timerBusca.Enabled = false;
                using (var dbContext = new IntegradorDbContext())
                {
                    // Selects residents in the condominium scope given by GlobalVariables and the
                    // optional condominium filter. It left-joins CondominioRelacionado, so a
                    // resident without a match still appears with a null nome_curto, and keeps
                    // only the active or inactive state chosen in cbAtivo.
                    var moradoresQuery = from mor in dbContext.Morador.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, condominioFiltroId)
                                         from condRel in dbContext.CondominioRelacionado.Where(x => x.condominio == mor.condominio_id).DefaultIfEmpty()

                                         where mor.ativo == ativoMorador
                                         select new { mor, condRel.nome_curto };

                    if (!string.IsNullOrWhiteSpace(nomeMorador))
                    {
                        // One search text is matched as a substring against name, RG, CPF, vehicle
                        // brand, model, color and plate. Hyphens are removed on both sides for the
                        // plate, so typing "ABC1234" also finds "ABC-1234".
                        moradoresQuery = moradoresQuery.Where(x => x.mor.pessoa.nome_busca.ToLower().Contains(nomeMorador.ToLower()) ||
                                                                   x.mor.pessoa.rg.ToLower().Contains(nomeMorador.ToLower()) ||
                                                                   x.mor.pessoa.cpf.ToLower().Contains(nomeMorador.ToLower()) ||
                                                                   x.mor.veiculo.marca.nome.ToLower().Contains(nomeMorador.ToLower()) ||
                                                                   x.mor.veiculo.modelo.nome.ToLower().Contains(nomeMorador.ToLower()) ||
                                                                   x.mor.veiculo.cor.nome.ToLower().Contains(nomeMorador.ToLower()) ||
                                                                   x.mor.veiculo.placa.ToLower().Replace("-", "").Contains(nomeMorador.ToLower().Replace("-", "")));
                    }

                    if (!string.IsNullOrWhiteSpace(cartaoNumero))
                    {
                        // Besides the typed text, the card number is compared in two derived
                        // forms, numeroCartao and serial.
                        var numeroCartao = "9999999";
                        var serial = "";
                        // Only text that parses as an unsigned integer is converted: the result of
                        // ConverterDeWiegand is read as hexadecimal and written back as a decimal
                        // string. Otherwise numeroCartao keeps its initial value and newNumber is
                        // 0.
                        if (uint.TryParse(cartaoNumero, out var newNumber))
                        {
                            numeroCartao = uint.Parse(IntegradorLib.ConverterDeWiegand((cartaoNumero)), System.Globalization.NumberStyles.HexNumber).ToString();
                        }

                        // serial depends on the configured card type. For Serial it is the
                        // converted value; for Ultimos6Caracteres it is the typed text cut to its
                        // last six characters, so "12345678" becomes "345678". For other types,
                        // and for zero or non-numeric input, it stays empty.
                        if (GlobalVariables.CARTAO_TIPO == MiveMex.Enumeration.CartaoTipo.Serial)
                        {
                            if (newNumber > 0)
                            {
                                serial = IntegradorLib.ConverterDeWiegand((cartaoNumero));
                            }
                        }
                        else
                        {
                            if (GlobalVariables.CARTAO_TIPO == MiveMex.Enumeration.CartaoTipo.Ultimos6Caracteres && newNumber > 0)
                            {
                                serial = cartaoNumero;
                                if (serial.Length > 6)
                                    serial = serial.Substring(serial.Length - 6, 6);
                            }
                        }

                        // Keeps a resident only if an active device linked through
                        // morador_id_local matches any of the forms; the serial test is skipped
                        // while serial is empty.
                        moradoresQuery = moradoresQuery.Where(mor => dbContext.Dispositivo.Any(disp => disp.ativo &&
                                                                                                (disp.serial_exibicao.ToLower().Contains(cartaoNumero.ToLower()) ||
                                                                                                disp.cartao_numero.Contains(numeroCartao) ||
                                                                                                disp.cartao_numero.Contains(cartaoNumero.ToLower()) ||
                                                                                                disp.serial.ToLower().Contains(cartaoNumero.ToLower()) ||
                                                                                                (serial != "" && disp.serial.ToLower().Contains(serial.ToLower()))) &&
                                                                                                disp.morador_id_local == mor.mor.id_local));
                    }

                    // Keeps only residents with at least one active device marked as inside the
                    // condominium.
                    if (dentroDoCondominio)
                        moradoresQuery = moradoresQuery.Where(mor => dbContext.Dispositivo.Any(disp => disp.ativo && disp.dentro_condominio.HasValue && disp.dentro_condominio.Value && disp.morador_id_local == mor.mor.id_local));

                    // The group, block, unit and type filters each apply only for a positive id;
                    // null, empty or 0 leaves that filter off. Group is checked against the
                    // resident's active devices, and the others against the resident's unit or
                    // type.
                    if (moradorGrupo != null && !string.IsNullOrEmpty(moradorGrupo.ToString()) && int.Parse(moradorGrupo.ToString()) > 0)
                    {
                        int grupo = int.Parse(moradorGrupo.ToString());

                        moradoresQuery = moradoresQuery.Where(mor => dbContext.Dispositivo.Any(disp => disp.grupo_id == grupo &&
                                                                                                disp.ativo &&
                                                                                                disp.morador_id_local == mor.mor.id_local));
                    }

                    if (blocoMorador != null && !string.IsNullOrEmpty(blocoMorador.ToString()) && int.Parse(blocoMorador.ToString()) > 0)
                    {
                        int bloco = int.Parse(blocoMorador.ToString());

                        moradoresQuery = moradoresQuery.Where(x => x.mor.unidade.bloco_id == bloco);
                    }

                    if (unidadeMorador != null && !string.IsNullOrEmpty(unidadeMorador.ToString()) && int.Parse(unidadeMorador.ToString()) > 0)
                    {
                        int unidade = int.Parse(unidadeMorador.ToString());

                        moradoresQuery = moradoresQuery.Where(x => x.mor.unidade_id == unidade);
                    }

                    if (moradorTipo != null && !string.IsNullOrEmpty(moradorTipo.ToString()) && int.Parse(moradorTipo.ToString()) > 0)
                    {
                        int morTipo = int.Parse(moradorTipo.ToString());

                        moradoresQuery = moradoresQuery.Where(x => x.mor.morador_tipo_id == morTipo);
                    }

                    // Nome is the person's name when a person is linked, and otherwise "brand -
                    // model - color - plate" of the vehicle. The query is materialized with ToList
                    // before OrderBy, so sorting by Nome and the Linha1/Linha2 assignment run in
                    // memory.
                    listaMoradores = moradoresQuery
                        .Select(x => new MoradorRow
                        {
                            IdMorador = x.mor.id_local,
                            IdUnidade = x.mor.unidade_id,
                            Nome = x.mor.pessoa_id_local.HasValue ? x.mor.pessoa.nome :
                                   x.mor.veiculo.marca.nome + " - " + x.mor.veiculo.modelo.nome + " - " + x.mor.veiculo.cor.nome + " - " + x.mor.veiculo.placa,
                            Tipo = x.mor.morador_tipo.nome,
                            Unidade = x.mor.unidade.nome,
                            Bloco = x.mor.unidade.bloco.nome,
                            Veiculo = x.mor.veiculo_id_local.HasValue,
                            CondominioNome = x.nome_curto
                        })
                        .ToList()
                        .OrderBy(x => x.Nome)
                        .Select(x =>
                        {
                            // When a list of condominiums is configured, the first line shows the
                            // condominium short name and the second "block - unit"; otherwise the
                            // first line is the unit and the second the block.
                            if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
                            {
                                x.Linha1 = x.CondominioNome;
                                x.Linha2 = x.Bloco + " - " + x.Unidade;
                            }
                            else
                            {
                                x.Linha1 = x.Unidade;
                                x.Linha2 = x.Bloco;
                            }

                            return x;
                        }).ToList();

                        // Rows are filtered by the operator's CON permissions. With both
                        // permissions every row is kept. With only the resident permission,
                        // vehicle rows are removed. With only the vehicle permission, only vehicle
                        // rows are kept, and with neither permission no rows are kept.
                        bool morador = Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.MORADOR", "CON");
                        bool veiculo = Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.AUTOMOVEL", "CON");

                        if (morador && veiculo)
                        {
                            Dispatcher.Invoke(() => lvMoradores.ItemsSource = listaMoradores);
                        }
                        else if (morador)
                        {
                            listaMoradores = listaMoradores.Where(x => !x.Veiculo).OrderBy(x => x.Nome).ToList();

                            Dispatcher.Invoke(() => lvMoradores.ItemsSource = listaMoradores);
                        }
                        else
                        {
                            listaMoradores = listaMoradores.Where(x => x.Veiculo && veiculo).OrderBy(x => x.Nome).ToList();

                            Dispatcher.Invoke(() => lvMoradores.ItemsSource = listaMoradores);
                        }

                        // This replaces the full list just assigned to ItemsSource with the slice
                        // for paginaAtual, which was reset to 0 when this load started.
                        PaginacaoCarregarRegistrosPaginaAtual();
                }

                // emptyState is set after the page slice has been assigned, so it reflects whether
                // the current page has rows.
                Dispatcher.Invoke(() => {
                    if (!lvMoradores.HasItems)
                    {
                        emptyState.Visibility = Visibility.Visible;
                    }
                    else 
                    {
                        emptyState.Visibility = Visibility.Collapsed;
                    }
                });
            });
        }

        public void LimparCamposMoradores()
        {
            // The fields are reset and the search control is cleared through limparBusca; only
            // then are the stored block, unit and condominium ids nulled and the list reloaded
            // with the defaults.
            tbNomeDocumento.Text = "";
            tbNumCartao.Text = "";
            // An index of -1 leaves the combos without a value, which CarregarMoradores treats as
            // no type and no group filter.
            cbMoradorTipo.SelectedIndex = -1;
            cbMoradorGrupo.SelectedIndex = -1;
            // cbAtivo goes back to checked, so the reload lists active records.
            cbAtivo.IsChecked = true;

            limparBusca?.Invoke();
            blocoSelecionado = null;
            unidadeSelecionado = null;
            condominioSelecionado = null;

            CarregarMoradores();
            tbNomeDocumento.Focus();
        }
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked item's content is the MoradorRow bound to it.
            var item = ((ListViewItem)sender).Content as MoradorRow;

            // Person rows need the DET permission for residents; vehicle rows open without this
            // check.
            if (item.Veiculo == false)
            {
                if (Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.MORADOR", "DET") == false)
                {
                    MessageBoxPersonalizada.Show(Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.",
                    "Acesso negado", "warning", "OK");
                    return;
                }
            }

            Morador morador;
            using (var db = new IntegradorDbContext())
            {
                // The full Morador entity is read by the row's id_local in its own short-lived
                // context and then handed to the editor.
                morador = db.Morador.FirstOrDefault(x => x.id_local == item.IdMorador);
            }

            CarregarTelaNovoMorador(morador);
        }

        public void CarregarDados()
        {
            // The labels and the header of column 1 use the configurable names in GlobalVariables;
            // the Count check keeps index 1 in range.
            tbMoradores.Text = GlobalVariables.MoradorNomePlural;
            tbTipoMorador.Text = "Tipo do " + GlobalVariables.MoradorNome;

            var gView = (GridView)lvMoradores.View;
            if (gView != null && gView.Columns.Count > 1)
            {
                gView.Columns[1].Header = GlobalVariables.UnidadeNome;
            }
        }

        public void DefinirFoco()
        {
            // Background priority queues the focus change behind work dispatched at higher
            // priorities.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tbNomeDocumento.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        public void GetRetornoControleBusca(ControleBusca.ItenBusca itemSelecionado = null)
        {
            // Reloads only if at least one of the block, unit or condominium ids differs from the
            // stored one, so picking the same unit again skips the query. A null item clears all
            // three.
            var isDifferent = false;

            if (blocoSelecionado != itemSelecionado?.BlocoId ||
                unidadeSelecionado != itemSelecionado?.UnidadeId || condominioSelecionado != itemSelecionado?.CondominioId)
            {
                isDifferent = true;
            }

            blocoSelecionado = itemSelecionado?.BlocoId;
            unidadeSelecionado = itemSelecionado?.UnidadeId;
            condominioSelecionado = itemSelecionado?.CondominioId;

            if (isDifferent)
            {
                CarregarMoradores();
            }

            // With no item the method stops here; with an item it sets focus and restarts
            // timerBusca, so another load follows once the interval passes.
            if (itemSelecionado == null) { return; }

            DefinirFoco();

            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        public void CarregarTelaNovoMorador(Morador morador)
        {
            // A record with a linked person opens NovoMorador, kept in the main window's
            // novoMorador field; any other record opens NovoVeiculo. Both windows are non-modal,
            // owned by the main window, and report saves through MoradorCadastrado.
            if (morador.pessoa_id_local.HasValue)
            {
                GlobalVariables.MainWindow.novoMorador = new NovoMorador(morador.id_local);
                GlobalVariables.MainWindow.novoMorador.MoradorCadastrado += MoradorCadastro_MoradorCadastrado;
                GlobalVariables.MainWindow.novoMorador.Owner = App.Current.MainWindow;
                GlobalVariables.MainWindow.novoMorador.Show();
            }
            else
            {
                var veiculos = new NovoVeiculo(morador.id_local);
                veiculos.MoradorCadastrado += MoradorCadastro_MoradorCadastrado;
                veiculos.Owner = App.Current.MainWindow;
                veiculos.Show();
            }
        }

        /// <summary>
        /// Recarrega os dados na tela após o cadastro ou alteração de um morador
        /// </summary>
        /// <param name="morador">Morador que foi alterado ou cadastrado na tela NovoMorador</param>
        private void MoradorCadastro_MoradorCadastrado(Morador morador)
        {
            CarregarMoradores();
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the handler turns the timer off and hands
        /// the reload to the UI thread, where CarregarMoradores reads the controls.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            timerBusca.Enabled = false;
            this.Dispatcher.Invoke((Action)(() =>
            {
                paginaAtual = 0;
                CarregarMoradores();
            }));
        }
        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarMoradores();
        }

        private void BtLimpar_Click(object sender, RoutedEventArgs e)
        {
            LimparCamposMoradores();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as Button;
            // The row button's DataContext is the MoradorRow of its row; person rows get the same
            // DET check as in HandleDoubleClick.
            var cell = item.DataContext as MoradorRow;
            var morId = cell.IdMorador;

            if (cell.Veiculo == false && Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.MORADOR", "DET") == false)
            {
                MessageBoxPersonalizada.Show(Window.GetWindow(this), "Seu perfil de acesso não possui autorização para abrir este cadastro. Caso essa funcionalidade seja necessária, solicite a liberação ao administrador do sistema.",
                "Acesso negado", "warning", "OK");
                return;
            }

            Morador morador;
            using (var db = new IntegradorDbContext())
            {
                morador = db.Morador.FirstOrDefault(x => x.id_local == morId);
            }

            CarregarTelaNovoMorador(morador);
        }

        private void CbMoradorTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1) does not start a load.
            if (cbMoradorTipo.SelectedIndex != -1)
            {
                CarregarMoradores();
            }
        }

        private void LvMoradores_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lv = sender as ListView;
            ArrumaTamanhoMoradores(lv);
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
        /// Retorna o próximo registro caso exista registros restantes para serem retornados na pesquisa
        /// </summary>
        private void PaginacaoAvancar()
        {
            // Stops at the last page that has rows. With 60 rows, Count/30 is 2, so page 1 is the
            // last; the second test catches it because 60 % 30 is 0. With 65 rows, page 2 holds
            // rows 60-64 and the first test stops there. With no rows, page 0 is already the last.
            if (paginaAtual >= ((listaMoradores.Count / PAGINA_TAMANHO)) ||
                (paginaAtual == ((listaMoradores.Count / PAGINA_TAMANHO) - 1) && (listaMoradores.Count % PAGINA_TAMANHO) == 0))
            {
                return;
            }

            paginaAtual++;
            PaginacaoCarregarRegistrosPaginaAtual();
        }

        /// <summary>
        /// Volta registros caso se já tenha percorrido pelo menos uma página anteriormente
        /// </summary>
        private void PaginacaoVoltar()
        {
            // Page 0 is the lower bound.
            if (paginaAtual <= 0) { return; }
            paginaAtual--;
            PaginacaoCarregarRegistrosPaginaAtual();
        }

        /// <summary>
        /// Exibe os resultados da página atual na tela
        /// </summary>
        private void PaginacaoCarregarRegistrosPaginaAtual()
        {
            // The slice is taken on the calling thread, which may be the load task, and only the
            // assignment goes through Dispatcher.Invoke.
            var straux = listaMoradores.Skip(paginaAtual * PAGINA_TAMANHO).Take(PAGINA_TAMANHO).ToList();

            this.Dispatcher.Invoke((Action)(() =>
            {
                lvMoradores.ItemsSource = straux;
                // Shows the zero-based start offset, the end offset and the total; for example,
                // page 1 of 65 rows reads "30 - 60 de 65".
                tbPagina.Text = (paginaAtual * PAGINA_TAMANHO).ToString() + " - " + (paginaAtual * PAGINA_TAMANHO + straux.Count()).ToString() + " de " + listaMoradores.Count.ToString();
            }));
        }

        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CarregarMoradores();
        }

        private void TbNumCartao_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Restarting the timer puts off the search until typing stops for the interval.
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void TbNome_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same debounce as the card number box.
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void LvMoradores_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Column sizing runs again when visibility changes, since widths read while the list
            // was not laid out make ArrumaTamanhoMoradores return early.
            ArrumaTamanhoMoradores(sender as ListView);
        }

        private void LvMoradores_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {                                                                
             ArrumaTamanhoMoradores(sender as ListView);
        }

        private void CbAtivo_Unchecked(object sender, RoutedEventArgs e)
        {
            // Reloads with ativo false, so the list shows inactive records.
            CarregarMoradores();
        }

        private void cbMoradorGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbCondominio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected id of 0 is stored as null, which the search control treats as no
            // condominium filter.
            int? idCondominioSelecionado = Utility.Combo.GetNewSelectedValue(e.AddedItems);
            if (idCondominioSelecionado == 0)
            {
                idCondominioSelecionado = null;
            }

            // The search control gets the condominium first, then repeats its search with the
            // current text in lowercase and shows the results, and only then does the list reload.
            tbPesquisa.CondominioIdFiltro = idCondominioSelecionado;
            tbPesquisa.CarregarBusca(tbPesquisa.txtSearch.Text.ToLower(),false);
            tbPesquisa.ExibirResultados();
            CarregarMoradores();
        }

        private void cbDentroCond_Checked(object sender, RoutedEventArgs e)
        {
            // Reloads with the inside-condominium device filter on.
            CarregarMoradores();
        }
    }
}
