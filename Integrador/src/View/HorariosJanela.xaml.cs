/*
 * Shows the time windows (ZonaTempo rows) of one owner and lets the user add, edit and delete
 * them. The owner is an access authorization, a visitor or a resident, picked from whichever id
 * the constructor receives. Every reload reads the owner's active rows from the database, maps
 * them to ZonaTempoForm rows, binds them to the ListView, then resizes and centres the window.
 * Edit mode swaps a row's display controls for input controls inside its generated container.
 * Saving validates against the stored rows and then upserts. Deleting clears the row's active flag
 * and marks it unsynchronised. The time text boxes share handlers that keep an "HH:MM" layout and
 * step each segment with the arrow keys.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Data.Entity.Migrations;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Integrador.Utility;

namespace Integrador.View
{
    /// <summary>
    /// Lógica interna para HorariosJanela.xaml
    /// </summary>
    public partial class HorariosJanela : Window
    {

        /// <summary>
        /// The owner of the schedule. CarregarTituloJanela sets at most one of these three fields.
        /// GetZonaTempoFromDb and SalvarNovoHorario read them to filter rows and to fill the owner
        /// columns.
        /// </summary>
        private AutorizacaoAcesso autorizacaoAcesso = null;
        private Visitante visitante = null;
        private Morador morador = null;

        /// <summary>
        /// Created together with the window. Its two Visibility properties raise PropertyChanged
        /// when they change.
        /// </summary>
        private ZonaTempoContext zonaTempoContext = new ZonaTempoContext();

        /// <summary>
        /// Holds the id of the row being edited, or 0 when no row is being edited.
        /// GetZonaTempoFromDb compares each row against it to set IsEditing. Cancelling resets it
        /// to 0.
        /// </summary>
        public int IdLocalZonaTempoEdicao { get; private set; }
        /// <summary>
        /// The list currently bound to lvZonaTempo. CarregarListView replaces it with a fresh list
        /// on every reload. The edit and cancel handlers change it in place and then rebind it.
        /// </summary>
        private List<ZonaTempoForm> zonaTempoList = new List<ZonaTempoForm>();

        /// <summary>
        /// All three start as denied. They become true only after CarregarPermissoesUsuario has
        /// checked the logged user's level.
        /// </summary>
        private bool permissaoCadastrar = false;
        private bool permissaoExcluir = false;
        private bool permissaoEditar = false;

        /// <summary>
        /// Accepts three optional ids, and the first one that is neither null nor 0 picks the
        /// owner. The call order matters. Permissions must load before EditBotaoPermitido reads
        /// them. The owner must be resolved by CarregarTituloJanela before EditBotaoPermitido and
        /// CarregarListView use it.
        /// </summary>
        public HorariosJanela(int? autAcessoIdLocal = null, int? visitanteIdLocal = null, int? moradorIdLocal = null)
        {
            InitializeComponent();

            // Configurar o evento Click para o botão Close
            CloseButton.Click += (s, e) => Close();
            CarregarPermissoesUsuario();
            CarregarTituloJanela(autAcessoIdLocal, visitanteIdLocal, moradorIdLocal);
            EditBotaoPermitido();
            CarregarListView();
        }


        /// <summary>
        /// Checks the ids in the order authorization, visitor, resident, and treats 0 the same as
        /// null. Only the first match is looked up, so the other owner fields stay null. If no
        /// record is found, the title stays "Horários para " with nothing after it. For a resident,
        /// the title uses the linked person's name when pessoa_id_local is set, otherwise the
        /// vehicle identifier.
        /// </summary>
        private void CarregarTituloJanela(int? autIdLocal, int? visIdLocal, int? moradorIdLocal)
        {
            using (var db = new IntegradorDbContext())
            {
                if (autIdLocal != null && autIdLocal != 0)
                {
                    autorizacaoAcesso = db.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autIdLocal);
                }
                else if (visIdLocal != null && visIdLocal != 0)
                {
                    visitante = db.Visitante.FirstOrDefault(x => x.id_local == visIdLocal);
                }
                else if (moradorIdLocal != null && moradorIdLocal != 0)
                {
                    morador = db.Morador.FirstOrDefault(x => x.id_local == moradorIdLocal);
                }
                tbTitulo.Text = "Horários para ";
                if (visitante != null)
                {
                    tbTitulo.Text += visitante.nome;
                }
                else if (autorizacaoAcesso != null)
                {
                    tbTitulo.Text += autorizacaoAcesso.nome;
                }
                else if (morador != null)
                {
                    if (morador.pessoa_id_local != null)
                    {
                        tbTitulo.Text += morador.pessoa.nome;
                    }
                    else if (morador.veiculo_id_local != null)
                    {
                        tbTitulo.Text += morador.veiculo.GetIdentificador();
                    }
                }
            }

        }

        private void CarregarPermissoesUsuario()
        {
            // The same screen key is checked with the three operations INS, DEL and UPD. If nobody
            // is logged in, the level passed is null.
            permissaoCadastrar = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.ITG_GRADEHORARIO", "INS");
            permissaoExcluir = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.ITG_GRADEHORARIO", "DEL");
            permissaoEditar = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.ITG_GRADEHORARIO", "UPD");
            if (!permissaoCadastrar)
                btNovo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Applies only when the owner is an access authorization. If either the edit or the delete
        /// permission is missing, the new button is hidden and both action columns are squeezed to
        /// width 0. For visitors and residents, the per-row EnableEditar and EnableExcluir flags
        /// set in CarregarListView are the only restriction.
        /// </summary>
        private void EditBotaoPermitido()
        {
            //só edita horários de autorização de acesso
            if (autorizacaoAcesso != null)
            {
                if (!permissaoEditar || !permissaoExcluir)
                {
                    btNovo.Visibility = Visibility.Hidden;
                    var hAcoes = lvZonaTempo.FindName("hAcoes") as GridViewColumn;
                    var hExcluir= lvZonaTempo.FindName("hExcluir") as GridViewColumn;
                    if (hAcoes != null)
                        hAcoes.Width = 0;
                    if (hExcluir != null)
                        hExcluir.Width = 0;
                }
            }
        }

        /// <summary>
        /// The height grows with the row count. One row or none gives 250, and each row up to the
        /// fifth adds 42. For example, 3 rows give 250 + 2 * 42 = 334, and 5 rows give 418, the
        /// same fixed height used above five rows. After sizing, the window is centred on the
        /// monitor that holds its handle.
        /// </summary>
        private void AjustarTamanhoJanela()
        {
            var tamanhoPadrao = 250;
            Dispatcher.Invoke(() =>
            {
                int itemCount = lvZonaTempo.Items.Count;
                if (itemCount > 1 && itemCount <= 5)
                {
                    horarioJanelaWindow.Height = tamanhoPadrao + ((itemCount - 1) * 42);
                }
                else if (itemCount > 5)
                {
                    horarioJanelaWindow.Height = 418;
                }
                else if (itemCount <= 1)
                {
                    horarioJanelaWindow.Height = tamanhoPadrao;
                }

                //centralizando janela
                var ww = ActualWidth;
                var wh = ActualHeight;
                
                // WPF has no screen API of its own, so the WinForms Screen class is reached
                // through the window's native handle.
                var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
                var screen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);
                var screenWidth = screen.Bounds.Width;
                var screenHeight = screen.Bounds.Height;
                var screenLeft = screen.Bounds.X;
                var screenTop = screen.Bounds.Y;
                // Centres within that monitor's bounds. For example, a 1920-wide screen at X 0 and
                // a window 600 wide give Left = (1920 - 600) / 2 = 660.
                var newPositionLeft = screenLeft + (screenWidth - ww) / 2;
                var newPositionTop = screenTop + (screenHeight - wh) / 2;
                Left = newPositionLeft;
                Top = newPositionTop;
            });
        }

        // Variável de controle para evitar ciclos de eventos durante atualizações programáticas
        private bool _isUpdatingText = false;

        /// <summary>
        /// Discards every typed character that is not a digit, including ':'. Typed input therefore
        /// never adds a colon, and the colon normally comes from txtHora_TextChanged.
        /// </summary>
        private void txtHora_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Permite entrada apenas de números
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        /// <summary>
        /// Reformats digit-only text into "HH:MM" as the user types, and paints the text red
        /// whenever TimeSpan.TryParse rejects it. Once the colon is present, later changes take the
        /// early branch below and are only recoloured, not reformatted. The _isUpdatingText guard
        /// lets the handler's own write to Text pass through without reprocessing.
        /// </summary>
        private void txtHora_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isUpdatingText)
                return;

            var txtBox = sender as TextBox;
            string textDigits;
            string newText;
            int caretPosition;
            TimeSpan ts;

            // Verifica se o usuário está digitando ":" manualmente
            if (txtBox.Text.Contains(":"))
            {
                // A text such as "99:99" fails to parse and turns red, while "08:30" turns black.
                if (TimeSpan.TryParse(txtBox.Text, out ts))
                    txtBox.Foreground = Brushes.Black;
                else
                    txtBox.Foreground = Brushes.Red;
                // Se contiver ":", a formatação já foi inserida pelo usuário; nada a fazer
                return;
            }

            // Obtém apenas os dígitos do texto
            textDigits = new string(txtBox.Text.Where(char.IsDigit).ToArray());
            // Keeps only the first four digits, so pasting "12345" leaves "1234".
            if (textDigits.Length > 4)
            {
                textDigits = textDigits.Substring(0, 4);
            }

            // Anterior posição do cursor, caso necessário para posterior ajuste
            int previousCaretIndex = txtBox.SelectionStart;

            newText = textDigits;
            // With fewer than 3 digits, no colon is added and the caret goes to the end. For
            // example, "9" stays "9" with the caret at 1.
            caretPosition = textDigits.Length;

            // Se houver pelo menos 3 dígitos, insere os dois pontos na 3ª posição
            if (textDigits.Length >= 3)
            {
                // Index 2 puts the colon between hours and minutes. For example, "093" becomes
                // "09:3" and "0930" becomes "09:30", with the caret at 4 in both cases.
                newText = textDigits.Insert(2, ":");
                caretPosition = 4;
            }

            // Atualiza o texto sem gerar um loop infinito
            _isUpdatingText = true;
            // Setting Text raises TextChanged again straight away. The flag set just before makes
            // that nested call return, and clearing it afterwards re-enables normal handling.
            txtBox.Text = newText;
            txtBox.CaretIndex = caretPosition;
            _isUpdatingText = false;

            if (TimeSpan.TryParse(txtBox.Text, out ts))
                txtBox.Foreground = Brushes.Black;
            else
                txtBox.Foreground = Brushes.Red;
        }

        /// <summary>
        /// Up and Down step the selected two-character segment and wrap around its range. Left and
        /// Right jump between the hour and minute segments. Any other key, or a selection that does
        /// not fit, falls through to the TextBox's normal handling.
        /// </summary>
        private void txtHora_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                int selStart = txtBox.SelectionStart;
                int selLength = txtBox.SelectionLength;
                // Permite alteração somente quando um segmento de dois dígitos estiver selecionado
                if (selLength != 2)
                {
                    return;
                }

                int value;
                if (!int.TryParse(txtBox.SelectedText, out value))
                    return;

                // Se o caret estiver nas horas, utiliza intervalo 0-23, senão 0-59
                bool isHourPart = (selStart <= 2);
                int min = 0;
                int max = isHourPart ? 23 : 59;

                if (e.Key == Key.Up)
                {
                    // Wraps at the limits. Up on "23" hours gives "00", and Down on "00" minutes
                    // gives "59".
                    value++;
                    if (value > max)
                        value = min;
                }
                else if (e.Key == Key.Down)
                {
                    value--;
                    if (value < min)
                        value = max;
                }

                // Formata o valor para manter dois dígitos (ex: "05")
                string newSegment = value.ToString("D2");

                // Atualiza o texto do TextBox substituindo o segmento selecionado
                string currentText = txtBox.Text;
                string newText = currentText.Substring(0, selStart) + newSegment + currentText.Substring(selStart + selLength);
                // This write raises TextChanged. Because the text already has a colon, it is only
                // recoloured there.
                txtBox.Text = newText;

                // Restaura a seleção original
                txtBox.SelectionStart = selStart;
                txtBox.SelectionLength = 2;

                // Marking the key handled stops the TextBox from also moving the caret up or down.
                e.Handled = true;
            }
            else
            {
                //gambi paliativa para controlar a troca para minutos/segundos ( 00|:00) e horas/minutos (|00:00) quando o usuario não troca com o mouse e sim com as setas esq/dir do teclado
                if (txtBox.SelectionLength > 1 && (e.Key == Key.Right || e.Key == Key.Left ))
                {
                    // Starts 0 or 1 mean the hour segment is selected, so the selection moves to
                    // minutes at index 3. Starts 3 or 4 move it back to hours at index 0. Other
                    // starts, such as 2, get the default arrow behaviour.
                    if (txtBox.SelectionStart == 0 || txtBox.SelectionStart == 1)
                    {
                        txtBox.SelectionStart = 3;
                        txtBox.SelectionLength = 2;
                        e.Handled = true;
                        return;
                    }
                    else if (txtBox.SelectionStart == 3 || txtBox.SelectionStart == 4)
                    {
                        txtBox.SelectionStart = 0;
                        txtBox.SelectionLength = 2;
                        e.Handled = true;
                        return;
                    }
                }

            }

        }

        /// <summary>
        /// Replaces click-to-place-caret with segment selection. This way Up/Down always find a
        /// two-character selection to step.
        /// </summary>
        private void txtHora_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sobrescreve o comportamento padrão do clique
            var txtBox = sender as TextBox;
            // Impede que o clique posicione o cursor automaticamente
            e.Handled = true;

            // Garante que o TextBox esteja ativo
            txtBox.Focus();

            // Obtém a posição do clique em relação ao TextBox
            Point p = e.GetPosition(txtBox);
            // Descobre o índice do caractere que ocupa essa posição
            int charIndex = txtBox.GetCharacterIndexFromPoint(p, true);

            // Se o clique ocorrer no lado das horas ("HH")
            if (charIndex < 2)
            {
                // Snapping to text returns the nearest character. Indexes 0 and 1 select the
                // hours, while the colon at 2 and anything after it select the minutes.
                txtBox.Select(0, 2);
            }
            // Se o clique ocorrer no lado dos minutos ("MM")
            else
            {
                txtBox.Select(3, 2);
            }
        }

        /// <summary>
        /// Returns the owner's active rows as form rows, or an empty list when no owner was
        /// resolved. The first ToList runs the filter in the database. The TimeSpan formatting then
        /// runs in memory on the fetched rows, so 8 h 5 min shows as "08:05". Rows whose id equals
        /// IdLocalZonaTempoEdicao come back with IsEditing set.
        /// </summary>
        private List<ZonaTempoForm> GetZonaTempoFromDb()
        {
            using (var db = new IntegradorDbContext())
            {
                if (autorizacaoAcesso != null)
                {
                    return db.ZonaTempo.Where(x => x.autorizacao_acesso_id_local == autorizacaoAcesso.id_local && x.ativo).ToList().Select(x => new ZonaTempoForm { IdLocal = x.id_local, DtInicio = x.dt_ini, DtFim = x.dt_fim, Inicio = x.inicio.ToString(@"hh\:mm"), Fim = x.fim.ToString(@"hh\:mm"), BoolSegunda = x.segunda, BoolTerca = x.terca, BoolQuarta = x.quarta, BoolQuinta = x.quinta, BoolSexta = x.sexta, BoolSabado = x.sabado, BoolDomingo = x.domingo, BoolFeriado = x.feriado, IsEditing = IdLocalZonaTempoEdicao == x.id_local }).ToList();
                }
                else if (visitante != null)
                {
                    return db.ZonaTempo.Where(x => x.visitante_id_local == visitante.id_local && x.ativo).ToList().Select(x => new ZonaTempoForm { IdLocal = x.id_local, DtInicio = x.dt_ini, DtFim = x.dt_fim, Inicio = x.inicio.ToString(@"hh\:mm"), Fim = x.fim.ToString(@"hh\:mm"), BoolSegunda = x.segunda, BoolTerca = x.terca, BoolQuarta = x.quarta, BoolQuinta = x.quinta, BoolSexta = x.sexta, BoolSabado = x.sabado, BoolDomingo = x.domingo, BoolFeriado = x.feriado, IsEditing = IdLocalZonaTempoEdicao == x.id_local }).ToList();
                }
                else if (morador != null)
                {
                    return db.ZonaTempo.Where(x => x.morador_id_local == morador.id_local && x.ativo).ToList().Select(x => new ZonaTempoForm { IdLocal = x.id_local, DtInicio = x.dt_ini, DtFim = x.dt_fim, Inicio = x.inicio.ToString(@"hh\:mm"), Fim = x.fim.ToString(@"hh\:mm"), BoolSegunda = x.segunda, BoolTerca = x.terca, BoolQuarta = x.quarta, BoolQuinta = x.quinta, BoolSexta = x.sexta, BoolSabado = x.sabado, BoolDomingo = x.domingo, BoolFeriado = x.feriado, IsEditing = IdLocalZonaTempoEdicao == x.id_local }).ToList();
                }
                else
                {
                    return new List<ZonaTempoForm>();
                }
            }
        }

        /// <summary>
        /// Rebuilds the bound list from the database, so any unsaved new row or uncommitted edit is
        /// dropped. Stored rows are sorted by IdLocal. When carregarComInsercao is true, a blank
        /// row with id 0 and 00:00 to 23:59 is appended last. btNovo_Click and
        /// btCancelarEdicao_Click both rely on that row being the last item.
        /// </summary>
        private void CarregarListView(bool carregarComInsercao = false)
        {
            this.zonaTempoList = GetZonaTempoFromDb();
            if (zonaTempoList.Count > 0) 
            {
                zonaTempoList = zonaTempoList.OrderBy(x => x.IdLocal).ToList();
            }
            if (carregarComInsercao) 
            {
                zonaTempoList.Add(new ZonaTempoForm { Inicio = "00:00", Fim = "23:59", IdLocal = 0 });
            }
            // Rows arrive with both actions enabled, so only the missing permissions need to
            // switch them off.
            if (!permissaoExcluir)
                zonaTempoList.ForEach(x => x.EnableExcluir = false);
            if (!permissaoEditar)
                zonaTempoList.ForEach(x => x.EnableEditar = false);

            // Clearing ItemsSource first makes the ListView regenerate its rows even when the same
            // list instance is assigned again.
            lvZonaTempo.ItemsSource = null;
            lvZonaTempo.ItemsSource = zonaTempoList;

            emptyState.Visibility = zonaTempoList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            //ajusta o tamanho da janela para o tamanho do conteúdo
            AjustarTamanhoJanela();
        }

        /// <summary>
        /// Id 0 means the row is new and gets a new entity. Any other id loads the stored row to
        /// overwrite it. Every save sets the row active and unsynchronised. The method returns
        /// false, without saving, when either time text does not parse. The owner columns come from
        /// the single resolved owner, so the other two owners' columns end up null. Insert and
        /// update stamp different date fields.
        /// </summary>
        private bool SalvarNovoHorario(ZonaTempoForm zonaTempoForm)
        {
            using (var db = new IntegradorDbContext())
            {
                ZonaTempo zonaTempo = null;
                if (zonaTempoForm.IdLocal == 0)
                {
                    zonaTempo = new ZonaTempo();
                }
                else 
                {
                    zonaTempo = db.ZonaTempo.FirstOrDefault(x => x.id_local == zonaTempoForm.IdLocal);
                }

                zonaTempo.ativo = true;
                zonaTempo.sincronizado = false;
                zonaTempo.dt_ini = zonaTempoForm.DtInicio;
                zonaTempo.dt_fim = zonaTempoForm.DtFim;
                if (TimeSpan.TryParse(zonaTempoForm.Inicio, out var inicio))
                {
                    zonaTempo.inicio = inicio;
                }
                else
                {
                    return false;
                }
                if (TimeSpan.TryParse(zonaTempoForm.Fim, out var fim))
                {
                    zonaTempo.fim = fim;
                }
                else
                {
                    return false;
                }
                zonaTempo.segunda = zonaTempoForm.BoolSegunda;
                zonaTempo.terca = zonaTempoForm.BoolTerca;
                zonaTempo.quarta = zonaTempoForm.BoolQuarta;
                zonaTempo.quinta = zonaTempoForm.BoolQuinta;
                zonaTempo.sexta = zonaTempoForm.BoolSexta;
                zonaTempo.sabado = zonaTempoForm.BoolSabado;
                zonaTempo.domingo = zonaTempoForm.BoolDomingo;
                zonaTempo.feriado = zonaTempoForm.BoolFeriado;
                // Each owner is stored twice, once by its local id and once by the id held in its
                // own record, through the null-conditional reads.
                zonaTempo.autorizacao_acesso_id_local = autorizacaoAcesso?.id_local;
                zonaTempo.autorizacao_acesso_id = autorizacaoAcesso?.autorizacao_acesso;
                zonaTempo.visitante_id_local = this.visitante?.id_local;
                zonaTempo.visitante_id = this.visitante?.visitante;
                zonaTempo.morador_id = this.morador?.morador;
                zonaTempo.morador_id_local = this.morador?.id_local;
                zonaTempo.pessoa = GlobalVariables.PessoaLogada?.pessoa;
                if (zonaTempoForm.IdLocal == 0)
                {
                    zonaTempo.dt_insert = DateTime.Now;
                    zonaTempo.condominio_id = GlobalVariables.ID_CONDOMINIO;
                }
                else 
                {
                    zonaTempo.dt_update = DateTime.Now;
                }
                // AddOrUpdate matches by the entity key. The same call therefore inserts the new
                // entity and updates the one loaded above.
                db.ZonaTempo.AddOrUpdate(zonaTempo);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// Finds the row id through the clicked button's DataContext. It re-reads the stored row
        /// and returns silently if the row no longer exists or is already inactive. Nothing changes
        /// until the user confirms with Yes.
        /// </summary>
        private void btExcluirHorario_Click(object sender, RoutedEventArgs e)
        {
            var zonaTempoForm = (sender as System.Windows.Controls.Button).DataContext as ZonaTempoForm;
            int zonaTempoIdLocal = zonaTempoForm.IdLocal;
            MostrarNovoCadastro(false);
            using (var db = new IntegradorDbContext())
            {
                var zonaTempo = db.ZonaTempo.FirstOrDefault(x => x.id_local == zonaTempoIdLocal && x.ativo);
                if (zonaTempo == null)
                    return;
                if (MessageBoxPersonalizada.Show(this, "Apagar zona de tempo selecionada?", "Atenção", "warning", "YesNo") == MessageBoxResult.Yes) 
                {
                    // The entity was loaded by this same context, so ExcluirZonaTempo's
                    // SaveChanges sees the changed flags.
                    ExcluirZonaTempo(zonaTempo, db);
                    CarregarListView();
                }
            }
        }

        /// <summary>
        /// Soft delete: the row stays in the table. GetZonaTempoFromDb stops returning it because
        /// ativo is false, and sincronizado false marks it as still to be synchronised. The entity
        /// must be tracked by the context passed in, or SaveChanges has nothing to write.
        /// </summary>
        private void ExcluirZonaTempo(ZonaTempo zonaTempo, IntegradorDbContext dbContext)
        {
            zonaTempo.ativo = false;
            zonaTempo.sincronizado = false;
            zonaTempo.dt_update = DateTime.Now;
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Records the edited row's id and drops any unsaved new row (id 0) other than the clicked
        /// one, rebinding the list if it did. It then switches layouts on the dispatcher at Loaded
        /// priority, after the ListView has regenerated its containers. Only the clicked row enters
        /// edit mode, and every other generated row returns to display mode. Rows without a
        /// generated container are skipped.
        /// </summary>
        private void btEditarHorario_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            var itemAtual = button.DataContext as ZonaTempoForm;
            IdLocalZonaTempoEdicao = itemAtual.IdLocal;

            var itemNovo = zonaTempoList.FirstOrDefault(z => z.IdLocal == 0 && z != itemAtual);

            if (itemNovo != null)
            {
                zonaTempoList.Remove(itemNovo);
                AtualizarListView();
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var item in lvZonaTempo.Items)
                {
                    var listViewItem = lvZonaTempo.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListViewItem;
                    if (listViewItem != null)
                    {
                        SetEditTemplate(listViewItem, item == itemAtual);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);

        }

        /// <summary>
        /// Rebinds the same list instance. The null assignment forces the ListView to regenerate
        /// its rows.
        /// </summary>
        private void AtualizarListView()
        {
            // Força atualização da UI
            lvZonaTempo.ItemsSource = null;
            lvZonaTempo.ItemsSource = zonaTempoList;
        }

        // Mostra/esconde elementos baseando-se no estado de edição
        private void SetEditTemplate(DependencyObject parent, bool editar)
        {
            // Looks up the row's named controls inside its visual tree. Every name used here must
            // exist in the row template, because the results are used without null checks.
            var txtDtIni = FindChild<TextBlock>(parent, "txtDtIniItem");
            var txtDtFim = FindChild<TextBlock>(parent, "txtDtfimItem");
            var txtInicio = FindChild<TextBlock>(parent, "txtInicioItem");
            var txtFim = FindChild<TextBlock>(parent, "txtFimItem");
            var txtSegunda = FindChild<TextBlock>(parent, "txtSegundaItem");
            var txtTerca = FindChild<TextBlock>(parent, "txtTercaItem");
            var txtQuarta = FindChild<TextBlock>(parent, "txtQuartaItem");
            var txtQuinta = FindChild<TextBlock>(parent, "txtQuintaItem");
            var txtSexta = FindChild<TextBlock>(parent, "txtSextaItem");
            var txtSabado = FindChild<TextBlock>(parent, "txtSabadoItem");
            var txtDomingo = FindChild<TextBlock>(parent, "txtDomingoItem");
            var txtFeriado = FindChild<TextBlock>(parent, "txtFeriadoItem");

            // Edit mode collapses the read-only TextBlocks, and the editors below get the opposite
            // visibility.
            txtDtIni.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtDtFim.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtInicio.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtFim.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtSegunda.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtTerca.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtQuarta.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtQuinta.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtSexta.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtSabado.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtDomingo.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;
            txtFeriado.Visibility = editar ? Visibility.Collapsed : Visibility.Visible;

            var dtpInicio = FindChild<DatePicker>(parent, "dtpInicioItem");
            var dtpFim = FindChild<DatePicker>(parent, "dtpFimItem");
            var txtHoraIni = FindChild<TextBox>(parent, "txtHoraIni");
            var txtHoraFim = FindChild<TextBox>(parent, "txtHoraFim");
            var cbSegunda = FindChild<CheckBox>(parent, "cbSegundaItem");
            var cbTerca = FindChild<CheckBox>(parent, "cbTercaItem");
            var cbQuarta = FindChild<CheckBox>(parent, "cbQuartaItem");
            var cbQuinta = FindChild<CheckBox>(parent, "cbQuintaItem");
            var cbSexta = FindChild<CheckBox>(parent, "cbSextaItem");
            var cbSabado = FindChild<CheckBox>(parent, "cbSabadoItem");
            var cbDomingo = FindChild<CheckBox>(parent, "cbDomingoItem");
            var cbFeriado = FindChild<CheckBox>(parent, "cbFeriadoItem");


            dtpInicio.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            dtpFim.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            txtHoraIni.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            txtHoraFim.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbSegunda.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbTerca.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbQuarta.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbQuinta.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbSexta.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbSabado.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbDomingo.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            cbFeriado.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;

            if (editar) 
            {
                // Only empty pickers get defaults. Start becomes the current date and time, and
                // end becomes the last second of today. For example, today at 00:00, plus 1 day,
                // minus 1 second gives 23:59:59 today.
                dtpInicio.SelectedDate = dtpInicio.SelectedDate == null ? DateTime.Now : dtpInicio.SelectedDate;
                dtpFim.SelectedDate = dtpFim.SelectedDate == null ? DateTime.Now.Date.AddDays(1).AddSeconds(-1) : dtpFim.SelectedDate;
            }

            var btExcluir = FindChild<System.Windows.Controls.Button>(parent, "btExcluirHorario");
            var btSalvar = FindChild<System.Windows.Controls.Button>(parent, "btSalvarHorario");
            var btEditar = FindChild<System.Windows.Controls.Button>(parent, "btEditarHorario");
            var btCancelar = FindChild<System.Windows.Controls.Button>(parent, "btCancelarEdicao");

            // Edit mode offers Save and Cancel. Display mode offers Edit and Delete.
            btCancelar.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            btSalvar.Visibility = editar ? Visibility.Visible : Visibility.Collapsed;
            btEditar.Visibility = !editar ? Visibility.Visible : Visibility.Collapsed;
            btExcluir.Visibility = !editar ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element of type T with the
        /// given name, or the first T at all when the name is empty. It returns null when nothing
        /// matches. Only elements that are not of type T are descended into. A T whose name differs
        /// is skipped together with its whole subtree.
        /// </summary>
        private T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (!(child is T))
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Leaves edit mode: clears the edited id and walks up from the button to its ListViewItem
        /// to restore the display layout. It then removes the row if it was never saved and reloads
        /// from the database. The walk assumes the button sits inside a ListViewItem. When the
        /// bound list is empty, no reload happens.
        /// </summary>
        private void btCancelarEdicao_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;

            var item = button.DataContext as ZonaTempoForm;
            IdLocalZonaTempoEdicao = 0;


            // Aplica o template básico no ListView
            DependencyObject listViewItem = VisualTreeHelper.GetParent(button);
            while (!(listViewItem is System.Windows.Controls.ListViewItem))
                listViewItem = VisualTreeHelper.GetParent(listViewItem);
            SetEditTemplate(listViewItem, false);

            var itens = lvZonaTempo.ItemsSource as System.Collections.IList;
            if (itens != null && itens.Count > 0) 
            {
                // Reloading from the database drops an unsaved new row, the last item, and discards
                // the cancelled edits of a stored row.
                if (item.IdLocal == 0)
                    itens.RemoveAt(itens.Count - 1);
                lvZonaTempo.ItemsSource = null;
                lvZonaTempo.ItemsSource = itens;
                MostrarNovoCadastro(false);
                CarregarListView();
            }
        }

        /// <summary>
        /// Validation runs first, and a failure shows its message over the main window without
        /// saving. IdLocalZonaTempoEdicao keeps its value here, so the reload after saving still
        /// sets IsEditing on that row.
        /// </summary>
        private void btSalvarHorario_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as System.Windows.Controls.Button).DataContext as ZonaTempoForm;
            MostrarNovoCadastro(false);
            var retornoValidacao = ValidarZonaTempo(item);
            if (!retornoValidacao.isValid)
            {
                MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, retornoValidacao.msg, "Atenção", "warning", "OK");
                return;
            }
            SalvarNovoHorario(item);
            CarregarListView();
        }

        private void MostrarNovoCadastro(bool mostrar)
        {
        }

        /// <summary>
        /// Reloads with the blank row appended, then puts that last row into edit mode.
        /// ScrollIntoView and UpdateLayout make the ListView generate the row's container, so
        /// ContainerFromItem can find it. If the container is still null, the row stays in display
        /// layout.
        /// </summary>
        private void btNovo_Click(object sender, RoutedEventArgs e)
        {
            CarregarListView(carregarComInsercao: true);
            // Define o índice do item que você quer mostrar
            int index = lvZonaTempo.Items.Count - 1; // Índice do item desejado

            // Faz scroll para o item e aplica o foco dentro do ListView
            var item = lvZonaTempo.Items[index];
            lvZonaTempo.ScrollIntoView(item);

            // Atualiza o layout para garantir que o item foi renderizado
            lvZonaTempo.UpdateLayout();


            // Aplica o template básico no ListView
            var listViewItem = lvZonaTempo.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListViewItem;
            if (listViewItem != null)
            {
                SetEditTemplate(listViewItem, true);
                MostrarNovoCadastro(true);
            }
        }

        /// <summary>
        /// Result of ValidarZonaTempo. msg holds the first failed rule's text and is null when
        /// isValid is true.
        /// </summary>
        private class RetornoValidacao
        {
            public string msg { get; set; }
            public bool isValid { get; set; }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns at the first failure. The order is:
        /// duplicate, required dates, required times, at least one day, date order, parseable
        /// times, then start before end on the same day. The duplicate check compares against the
        /// owner's stored active rows, excluding the row being edited by its id.
        /// </summary>
        private RetornoValidacao ValidarZonaTempo(ZonaTempoForm zona)
        {
            var horarios = GetZonaTempoFromDb();

            // Verifica se já existe um horário igual cadastrado (exceto se estiver editando o mesmo id_local)
            bool jaExiste = horarios.Any(x => x.IdLocal != zona.IdLocal &&
                                              x.DtInicio == zona.DtInicio &&
                                              x.DtFim == zona.DtFim &&
                                              x.Inicio == zona.Inicio &&
                                              x.Fim == zona.Fim &&
                                              x.BoolSegunda == zona.BoolSegunda &&
                                              x.BoolTerca == zona.BoolTerca &&
                                              x.BoolQuarta == zona.BoolQuarta &&
                                              x.BoolQuinta == zona.BoolQuinta &&
                                              x.BoolSexta == zona.BoolSexta &&
                                              x.BoolSabado == zona.BoolSabado &&
                                              x.BoolDomingo == zona.BoolDomingo &&
                                              x.BoolFeriado == zona.BoolFeriado);
            if (jaExiste)
            {
                return new RetornoValidacao
                {
                    isValid = false,
                    msg = "Já existe um horário igual cadastrado. Verifique os dias e horários informados.",
                };
            }

            // Verificação da data (dt_inicio e dt_fim devem ser informados)
            if (!zona.DtInicio.HasValue || !zona.DtFim.HasValue)
            {
                return new RetornoValidacao
                {
                    isValid = false,
                    msg = "Data de início e fim devem ser preenchidas.",
                };
            }

            // Verificação do horário
            if (string.IsNullOrWhiteSpace(zona.Inicio) || string.IsNullOrWhiteSpace(zona.Fim))
            {
                return new RetornoValidacao
                {
                    isValid = false,
                    msg = "Horário de início e fim devem ser preenchidos.",
                };
            }

            // Verifica se pelo menos um dia ou feriado foi selecionado (não pode estar tudo false)
            if (!(zona.BoolSegunda || zona.BoolTerca || zona.BoolQuarta || zona.BoolQuinta || zona.BoolSexta || zona.BoolSabado || zona.BoolDomingo || zona.BoolFeriado))
            {
                return new RetornoValidacao
                {
                    isValid = false,
                    msg = "Ao menos um dia da semana ou feriado deve ser selecionado.",
                };
            }

            // Only the date parts are compared. The same day with any times passes here, and the
            // times are checked below.
            if (zona.DtFim.Value.Date < zona.DtInicio.Value.Date)
            {
                return new RetornoValidacao
                {
                    isValid = false,
                    msg = "A data de início deve ser menor ou igual à data de fim.",
                };
            }

            // Validação de horário (inicio deve ser menor que fim quando DtInicio == DtFim)
            if (TimeSpan.TryParse(zona.Inicio, out var ini) && TimeSpan.TryParse(zona.Fim, out var fim))
            {
                // Start must be before end only when both dates fall on the same calendar day.
                // Different dates allow, for example, 22:00 to 06:00.
                if (ini >= fim && zona.DtInicio.Value.Date == zona.DtFim.Value.Date)
                {
                    return new RetornoValidacao
                    {
                        isValid = false,
                        msg = "O horário de início deve ser menor que o horário de fim.",
                    };
                }
            }
            else
            {
                // Reached when a time text does not parse, for example "99:99".
                return new RetornoValidacao
                {
                    isValid = false,
                    msg = "Horário inválido.",
                };
            }

            return new RetornoValidacao
            {
                isValid = true,
                msg = null
            };
        }

        /// <summary>
        /// One ListView row. Inicio and Fim hold times as "HH:mm" text, and an IdLocal of 0 marks a
        /// row not yet stored. Each day has a bool for the editors and a read-only string for
        /// display. The string is "done" when the bool is set and an empty string otherwise.
        /// </summary>
        public class ZonaTempoForm 
        {
            /// <summary>
            /// Both start true. CarregarListView sets them false when the user lacks the matching
            /// permission.
            /// </summary>
            public bool EnableEditar { get; set; } = true;
            public bool EnableExcluir { get; set; } = true;
            public int IdLocal { get; set; }
            public DateTime? DtInicio { get; set; }
            public DateTime? DtFim { get; set; }
            public string Inicio { get; set; }
            public string Fim { get; set; }
            public bool BoolSegunda { get; set; }
            public string Segunda
            {
                get
                {
                    return BoolSegunda ? "done" : "";
                }
            }
            public bool BoolTerca { get; set; }
            public string Terca
            {
                get
                {
                    return BoolTerca ? "done" : "";
                }
            }
            public bool BoolQuarta { get; set; }
            public string Quarta
            {
                get
                {
                    return BoolQuarta ? "done" : "";
                }
            }
            public bool BoolQuinta { get; set; }
            public string Quinta
            {
                get
                {
                    return BoolQuinta ? "done" : "";
                }
            }
            public bool BoolSexta { get; set; }
            public string Sexta
            {
                get
                {
                    return BoolSexta ? "done" : "";
                }
            }
            public bool BoolSabado { get; set; }
            public string Sabado
            {
                get
                {
                    return BoolSabado ? "done" : "";
                }
            }
            public bool BoolDomingo { get; set; }
            public string Domingo
            {
                get
                {
                    return BoolDomingo ? "done" : "";
                }
            }
            public bool BoolFeriado { get; set; }
            public string Feriado
            {
                get
                {
                    return BoolFeriado ? "done" : "";
                }
            }
            /// <summary>
            /// Set by GetZonaTempoFromDb when IdLocal equals the window's IdLocalZonaTempoEdicao.
            /// </summary>
            public bool IsEditing { get; set; }

            public Visibility ExcluirVisibility { get; set; }
            public Visibility EditarVisibility { get; set; }
        }

        /// <summary>
        /// Holds two Visibility values and notifies bound views through INotifyPropertyChanged.
        /// </summary>
        public class ZonaTempoContext : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private Visibility _excluirVisibility;
            private Visibility _editarVisibility;

            public Visibility ExcluirVisibility
            {
                get => _excluirVisibility;
                set
                {
                    // Raises PropertyChanged only when the value actually changes, so assigning
                    // the same value sends no notification.
                    if (_excluirVisibility != value)
                    {
                        _excluirVisibility = value;
                        OnPropertyChanged(nameof(ExcluirVisibility));
                    }
                }
            }

            public Visibility EditarVisibility
            {
                get => _editarVisibility;
                set
                {
                    if (_editarVisibility != value)
                    {
                        _editarVisibility = value;
                        OnPropertyChanged(nameof(EditarVisibility));
                    }
                }
            }

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
