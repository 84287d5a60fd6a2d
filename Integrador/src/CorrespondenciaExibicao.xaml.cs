/*
 * A WPF user control that lists housing units together with their block and lets the operator mark
 * mail as present or collected, either row by row or by scanning a locker barcode.
 * CarregarCorrespondencia is the central refresh. It reloads the units, applies the filters read
 * from the text box, combo boxes and radio buttons, counts the result and shows one page of 30
 * rows. Most handlers end by calling it, and they pass true when a filter changed so the view
 * returns to the first page. The shared state across calls is the current page, the filtered
 * total, and a one-shot unit id set by CarregarUnidade. Collecting mail from a row can also fire a
 * Sonoff or Arduino output, either directly or through the SignalR hub.
 */
using MiveMex.DB;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Integrador.Utility;
using MiveMex.DB.Model;
using System.Threading.Tasks;
using Integrador.Controller.Arduino;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller.Sonoff;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para CorrespondenciaExibicao.xaml
    /// </summary>
    public partial class CorrespondenciaExibicao : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// CarregarUnidade must run before CarregarCorrespondencia so the one-shot unit filter is
        /// already set when the list loads. Without an id, the constructor only focuses the scan
        /// box and fills the block combo, and loads no rows.
        /// </summary>
        public CorrespondenciaExibicao(int? unidade_id = null)
        {
            InitializeComponent();
            Carregar();
            if (unidade_id != null)
            {
                CarregarUnidade((int)unidade_id);
                CarregarCorrespondencia();
            }
        }

        /// <summary>
        /// Bound row for the list view. BtAtivar and BtInativar are complementary, so each row
        /// shows exactly one of the two buttons, chosen by Correspondencia_ativa.
        /// </summary>
        public class CorrespondenciaRow
        {
            public string Nome { get; set; }
            public string ArmarioId { get; set; }
            public int Unidade_id { get; set; }
            public int Bloco_id { get; set; }
            public bool Correspondencia_ativa { get; set; }
            /// <summary>
            /// Correspondencia_ativa is a non-null bool, so TratarStatus always returns one of its
            /// two fixed labels here.
            /// </summary>
            public string Correspondencia_ativa_label
            {
                get
                {
                    return TratarStatus(this.Correspondencia_ativa);
                }
            }
            public Visibility BtAtivar
            {
                get
                {
                    if (this.Correspondencia_ativa)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }

            public Visibility BtInativar
            {
                get
                {
                    if (!this.Correspondencia_ativa)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }
        }

        private List<CorrespondenciaRow> listCorrespondencia;
        /// <summary>
        /// One-shot filter: CarregarCorrespondencia uses it once and then sets it back to null, so
        /// later refreshes use the normal UI filters.
        /// </summary>
        private int? unidade_id;

        /// <summary>
        /// Zero-based page index. totalRegistros holds the count after filtering but before paging,
        /// and PaginacaoAvancar uses it as the upper bound.
        /// </summary>
        private int paginaAtual = 0;
        private int totalRegistros = 0;
        private const int PAGINA_TAMANHO = 30;

        public void Carregar()
        {
            tbInserirCodigo.Focus();
            tbInserirCodigo.Focusable = true;
            Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO);
        }

        /// <summary>
        /// The UI values are read once at the start. The database query brings every matching unit
        /// into memory, and each later filter runs as LINQ to Objects on that list. The filters
        /// combine with AND.
        /// </summary>
        public void CarregarCorrespondencia(bool reiniciarPaginacao = false)
        {
            string serialArmario = tbCodigo.Text;
            var bloco = cbBloco.SelectedValue;
            var unidadeSelecionada = cbUnidade.SelectedValue;
            using (var db = new IntegradorDbContext())
            {
                // Joins Unidade.bloco_id to Bloco.bloco and keeps only active units with tipo
                // below 5. Nome becomes "block - unit", which is also the sort key for paging.
                listCorrespondencia = db.Unidade
                    .Join(db.Bloco, a => a.bloco_id, b => b.bloco, (unidade, bloco) => new { unidade, bloco })
                    .Where(rec => rec.unidade.ativo == true)
                    .Where(rec => rec.unidade.tipo < 5)
                    .Select(row => new CorrespondenciaRow
                    {
                        Nome = row.bloco.nome + " - " + row.unidade.nome,
                        ArmarioId = row.unidade.armario_id,
                        Unidade_id = row.unidade.unidade,
                        Bloco_id = row.unidade.bloco_id,
                        Correspondencia_ativa = row.unidade.correspondencia_ativa
                    })
                    .OrderBy(x => x.Nome)
                    .ToList();

                // The page is reset before counting, so a new filter never leaves the view on a
                // page past the end of a smaller result.
                if (reiniciarPaginacao)
                {
                    this.paginaAtual = 0;
                }

                // When a unit id was passed in, all UI filters are ignored. Only that unit is
                // shown, and only if its mail flag is set, and the id is then cleared.
                if (unidade_id != null)
                {
                    listCorrespondencia = listCorrespondencia.Where(x => ((
                    x.Unidade_id == unidade_id) && x.Correspondencia_ativa)).ToList();
                    unidade_id = null;
                }
                else
                {

                    // Case-insensitive substring match on the locker id. Once text is typed, units
                    // with no locker id drop out.
                    if (!string.IsNullOrEmpty(serialArmario))
                    {
                        listCorrespondencia = listCorrespondencia.Where(x => (x.ArmarioId != null && x.ArmarioId.ToLower().Contains(serialArmario.ToLower()))).ToList();
                    }
                    // A block value of 0 or below means no block filter. The same rule applies to
                    // the unit combo below.
                    if (bloco != null && !string.IsNullOrEmpty(bloco.ToString()) && int.Parse(bloco.ToString()) > 0)
                    {
                        int blocoSelecionado = int.Parse(bloco.ToString());
                        listCorrespondencia = listCorrespondencia.Where(x => (x.Bloco_id == blocoSelecionado)).ToList();
                    }
                    if (unidadeSelecionada != null && !string.IsNullOrEmpty(unidadeSelecionada.ToString()) && int.Parse(unidadeSelecionada.ToString()) > 0)
                    {
                        int unidadeApto = int.Parse(unidadeSelecionada.ToString());
                        listCorrespondencia = listCorrespondencia.Where(x => (x.Unidade_id == unidadeApto)).ToList();
                    }

                    // When neither of these two radios is checked (the "all" option), no status
                    // filter is applied.
                    if (rbComCorrespondencia.IsChecked == true)
                    {
                        listCorrespondencia = listCorrespondencia.Where(x => (x.Correspondencia_ativa == true)).ToList();
                    }
                    else if (rbSemCorrepondencia.IsChecked == true)
                    {
                        listCorrespondencia = listCorrespondencia.Where(x => (x.Correspondencia_ativa == false)).ToList();
                    }
                }

                this.totalRegistros = listCorrespondencia.Count();

                //Paginacao
                listCorrespondencia = listCorrespondencia.OrderBy(x => x.Nome).Skip(this.paginaAtual * PAGINA_TAMANHO).Take(PAGINA_TAMANHO).ToList();
                // Example: paginaAtual 2 skips 60 rows and takes up to 30. With 75 rows in total
                // this leaves 15, and the label reads "60 - 75 de 75". The first number is the
                // zero-based offset, not a one-based row number.
                Dispatcher.Invoke(() =>
                {
                    lvCorrespondencia.ItemsSource = listCorrespondencia;
                    tbPagina.Text = (this.paginaAtual * PAGINA_TAMANHO).ToString() + " - " + ((this.paginaAtual * PAGINA_TAMANHO) + listCorrespondencia.Count()).ToString() + " de " + totalRegistros.ToString();
                });

            }
        }

        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        public void BtLimpar_Click(object sender, RoutedEventArgs e)
        {
            LimparCamposCorrespondencia();
        }

        private void lvCorrespondencia_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrumaTamanhoMoradores(sender as ListView);
        }

        private void LvCorrespondencia_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ArrumaTamanhoMoradores(sender as ListView);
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
        /// Restores the default filters, which are "with mail" status and register mode for
        /// scanning, then reloads from the first page.
        /// </summary>
        public void LimparCamposCorrespondencia()
        {
            tbCodigo.Text = "";
            cbBloco.SelectedIndex = -1;
            cbUnidade.SelectedIndex = -1;
            rbComCorrespondencia.IsChecked = true;
            rbRegistrar.IsChecked = true;
            CarregarCorrespondencia(true);
        }

        /// <summary>
        /// The two bool cases map to fixed labels. A null status falls to default, where Nullable
        /// ToString yields an empty string.
        /// </summary>
        private static string TratarStatus(bool? status)
        {
            switch (status)
            {
                case true:
                    return "Com correspondência";
                case false:
                    return "Sem correspondência";
                default:
                    return status.ToString();
            }

        }

        /// <summary>
        /// Splits the list view width among the columns. Example: ActualWidth 1017 with a 17-pixel
        /// scrollbar gives 1000. Column 1 gets 180, column 2 gets 300 and column 3 gets 70. Column
        /// 0 then receives 1000 - 5 - 180 - 300 - 70 = 445, less the width of any further columns.
        /// The code expects at least four columns.
        /// </summary>
        public void ArrumaTamanhoMoradores(ListView listView)
        {
            var view = listView.View as GridView;

            //Obtém a largura disponível para a list view
            double listView_AvailableWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            //Valores para formatar a view
            double colunaNome = 0.18;
            double colunaArmario = 0.30;

            // Before layout, ActualWidth can be 0, which makes this negative. In that case
            // resizing is skipped.
            if (listView_AvailableWidth < 0)
            {
                return;
            }

            view.Columns[1].Width = listView_AvailableWidth * colunaNome;
            view.Columns[2].Width = listView_AvailableWidth * colunaArmario;
            view.Columns[3].Width = 70;

            //Redistribui a largura
            double totalWidth = 0;
            totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            totalWidth = totalWidth - 5;

            // Uses Width, which already holds the values set above, rather than ActualWidth,
            // which may still hold the previous layout's values.
            for (int i = 1; i < view.Columns.Count; ++i)
            {
                totalWidth -= view.Columns[i].Width;
            }

            // If the fixed columns do not fit, column 0 keeps its previous width.
            if (totalWidth < 0)
            {
                return;
            }

            view.Columns[0].Width = totalWidth;
        }

        /// <summary>
        /// After confirmation, the unit's mail flag is cleared and the unit is marked
        /// unsynchronized. Both are saved before any device action. Sonoff is checked first, and
        /// Arduino only when Sonoff is not active. In each branch, the first output of the
        /// condominium's active module of that type is looked up. With Conectar_equipamentos set,
        /// the first local controller is triggered. Otherwise, the output is sent to the hub.
        /// </summary>
        private void BtInativar_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Deseja baixar correspondência?", "Atenção", "warning", "YesNo");
            ReceptorSaida receptor_saida = null;
            if (result == MessageBoxResult.Yes)
            {
                var btn = sender as System.Windows.Controls.Button;
                var row = btn.DataContext as CorrespondenciaRow;
                using (var db = new IntegradorDbContext())
                {
                    var unidade = db.Unidade.FirstOrDefault(x => x.unidade == row.Unidade_id);
                    unidade.correspondencia_ativa = false;
                    unidade.sincronizado = false;
                    db.SaveChanges();
                    if (GlobalVariables.SonoffAtivo())
                    {
                        Modulo moduloSonoff = db.Modulo.FirstOrDefault(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)MiveMex.Enumeration.ModuloTipo.SONOFF && x.ativo == true);
                        if (moduloSonoff != null)
                        {
                            receptor_saida = db.ReceptorSaida.Where(x => x.receptor.modulo_id == moduloSonoff.modulo).FirstOrDefault();
                        }
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            SonoffController controller = GlobalVariables.listsonoffController.FirstOrDefault();
                            if (controller != null)
                            {
                                controller.SonoffAcionar(false);
                            }
                        }
                        else if (receptor_saida != null)
                        {
                            // The hub call runs on a separate task, so the click handler returns
                            // without waiting for it.
                            Task.Factory.StartNew(() => HubClientController.AcionarSaida(receptor_saida.receptor_saida));
                        }
                    }
                    else if (GlobalVariables.ArduinoAtivo())
                    {
                        Modulo moduloArduino = db.Modulo.FirstOrDefault(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)MiveMex.Enumeration.ModuloTipo.ARDUINO && x.ativo == true);
                        if (moduloArduino != null)
                        {
                            receptor_saida = db.ReceptorSaida.Where(x => x.receptor.modulo_id == moduloArduino.modulo).FirstOrDefault();
                        }
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            ArduinoController controller = GlobalVariables.listarduinoController.FirstOrDefault();
                            // The Arduino path needs the receptor output because it passes that
                            // output's numero. The Sonoff path above calls SonoffAcionar(false)
                            // without using receptor_saida.
                            if (controller != null && receptor_saida != null)
                            {
                                controller.ArduinoAcionar(receptor_saida.numero, true);
                            }
                        }
                        else if (receptor_saida != null)
                        {
                            Task.Factory.StartNew(() => HubClientController.AcionarSaida(receptor_saida.receptor_saida));
                        }
                    }
                }
                // Reloads without resetting the page, so the operator stays on the same page after
                // the change.
                CarregarCorrespondencia();
            }
        }
        /// <summary>
        /// Mirror of BtInativar_Click that sets the mail flag and marks the unit unsynchronized,
        /// but fires no device output.
        /// </summary>
        private void BtAtivar_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Deseja ativar essa correspondência?", "Atenção", "warning", "YesNo");
            if (result == MessageBoxResult.Yes)
            {
                var btn = sender as System.Windows.Controls.Button;
                var row = btn.DataContext as CorrespondenciaRow;
                using (var db = new IntegradorDbContext())
                {
                    var unidade = db.Unidade.FirstOrDefault(x => x.unidade == row.Unidade_id);
                    unidade.correspondencia_ativa = true;
                    unidade.sincronizado = false;
                    db.SaveChanges();
                }
                CarregarCorrespondencia();
            }
        }

        /// <summary>
        /// Every key release reruns the full query and returns to the first page.
        /// </summary>
        private void tbCodigo_KeyUp(object sender, KeyEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        /// <summary>
        /// Takes the filter text box's text as an exact armario_id match, unlike the substring
        /// filter in CarregarCorrespondencia. The first matching unit gets its mail flag set.
        /// </summary>
        private void btNovaCorrespondencia_Click(object sender, RoutedEventArgs e)
        {
            string serialArmario = tbCodigo.Text;
            var row = (sender as System.Windows.Controls.Button).DataContext as CorrespondenciaRow;
            using (var db = new IntegradorDbContext())
            {
                Unidade unidade = db.Unidade.FirstOrDefault(x => x.armario_id == serialArmario);
                if (unidade != null)
                {
                    unidade.correspondencia_ativa = true;
                    db.SaveChanges();
                    CarregarCorrespondencia();
                }
                else
                {
                    MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Não foi localizado uma unidade com esse codigo", "Erro", "error", "OK");
                }
            };
        }

        /// <summary>
        /// Index 0 disables the unit combo, and any other selection enables it. A cleared selection
        /// (-1) leaves its state unchanged. The unit list is always reloaded, using block 0 when
        /// nothing is selected.
        /// </summary>
        private void CbBloco_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (cbBloco.SelectedIndex != -1)
            {
                if (cbBloco.SelectedIndex == 0)
                {
                    cbUnidade.IsEnabled = false;
                    cbUnidade.Style = (Style)FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbUnidade.IsEnabled = true;
                    cbUnidade.Style = (Style)FindResource("cbStyle");
                }
            }
            Combo.CarregarUnidades(int.Parse(cbBloco.SelectedValue?.ToString() ?? "0"), ref cbUnidade);
        }

        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        private void cbCorrespondenciaAtivas_Click(object sender, RoutedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        private void cbCorrespondenciaInativas_Click(object sender, RoutedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        #region "Botões De Radio"
        /// <summary>
        /// Every radio change reloads from the first page with the new status filter.
        /// </summary>
        private void RadioComCorrespondencia_click(object sender, RoutedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        private void RadioBtTodos_click(object sender, RoutedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }

        private void RadioSemCorrespondencia_click(object sender, RoutedEventArgs e)
        {
            CarregarCorrespondencia(true);
        }
        #endregion

        #region "Tratamento Paginação"

        /// <summary>
        /// Stops when the next page would be empty. With 75 rows, 75/30 is 2, so pages 0 to 2 exist
        /// and the guard stops at 2. With 60 rows, the second condition stops at page 1 because 60
        /// % 30 is 0. With 0 rows, page 0 is already at 0/30 and it stops.
        /// </summary>
        private void PaginacaoAvancar()
        {
            if (this.paginaAtual >= (this.totalRegistros / PAGINA_TAMANHO) || (this.paginaAtual == ((this.totalRegistros / PAGINA_TAMANHO) - 1) && (this.totalRegistros % PAGINA_TAMANHO) == 0))
            {
                return;
            }
            this.paginaAtual++;
            CarregarCorrespondencia();
        }

        private void PaginacaoVoltar()
        {
            // Page 0 is the lower bound. Going back from it does nothing and does not reload.
            if (this.paginaAtual <= 0)
            {
                return;
            }
            this.paginaAtual--;
            CarregarCorrespondencia();
        }

        #endregion

        /// <summary>
        /// Handles a scanned barcode when Enter is pressed. Register mode sets the unit's mail
        /// flag, and the collect mode (rbBaixar) clears it. If neither radio is checked, the unit
        /// is saved unchanged. This path changes only correspondencia_ativa and fires no device
        /// output.
        /// </summary>
        private void tbInserirCodigo_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (String.IsNullOrEmpty(tbInserirCodigo.Text))
                {
                    return;
                }
                int serialArmario;
                // On a failed parse, TryParse leaves 0, so non-numeric text and a literal zero are
                // both rejected by the next check.
                int.TryParse(tbInserirCodigo.Text, out serialArmario);
                if (serialArmario == 0)
                {
                    MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Este código não corresponde a um código valido", "Código de barras invalido", "error", "OK");
                    return;
                }
                using (var db = new IntegradorDbContext())
                {
                    List<UnidadeAuxiliar> unidadesTemp = db.Unidade.Where(uni => uni.ativo == true && uni.tipo < 5 && uni.armario_id != null && uni.armario_id != "").Select(uni => new UnidadeAuxiliar { armarioId = uni.armario_id, unidadeId = uni.unidade }).ToList();
                    for (int i = 0; i < unidadesTemp.Count(); i++)
                    {
                        // Each locker id is normalized through int, which drops leading zeros.
                        // "0000012345" becomes "12345" and matches a scan of "00012345".
                        // Non-numeric ids become "0", which can never match because a scan of 0
                        // was rejected above.
                        int.TryParse(unidadesTemp[i].armarioId, out int valor);
                        unidadesTemp[i].armarioId = valor.ToString();
                    }
                    // With duplicate locker ids, the first match wins. With no match,
                    // FirstOrDefault gives 0, so the next query looks for unit id 0.
                    int unidadeId = unidadesTemp.Where(x => x.armarioId == serialArmario.ToString()).Select(x => x.unidadeId).FirstOrDefault();
                    Unidade unidade = db.Unidade.Where(x => x.ativo == true && x.unidade == unidadeId).FirstOrDefault();
                    if (unidade != null)
                    {
                        if ((bool)rbRegistrar.IsChecked)
                        {
                            unidade.correspondencia_ativa = true;
                        }
                        else if ((bool)rbBaixar.IsChecked)
                        {
                            unidade.correspondencia_ativa = false;
                        }

                        db.SaveChanges();
                        tbInserirCodigo.Text = "";
                        CarregarCorrespondencia();
                    }
                    else
                    {
                        MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Não foi localizado uma unidade com esse código de barras", "Código de barras invalido", "error", "OK");
                    }
                };

            }
        }

        /// <summary>
        /// Register and collect only change the meaning of the next scan, so focus returns to the
        /// scan box.
        /// </summary>
        private void RbRegistrar_click(object sender, RoutedEventArgs e)
        {
            tbInserirCodigo.Focus();
        }

        private void RbSaida_Click(object sender, RoutedEventArgs e)
        {
            tbInserirCodigo.Focus();
        }

        /// <summary>
        /// Sets the one-shot unit filter that the next CarregarCorrespondencia applies and clears.
        /// It also checks "with mail" so the radios match what is shown.
        /// </summary>
        public void CarregarUnidade(int unidade)
        {
            this.unidade_id = unidade;
            rbComCorrespondencia.IsChecked = true;
        }

        /// <summary>
        /// Left-pads with '0' to 10 characters, so "123" becomes "0000000123". Strings of 10 or
        /// more characters are returned unchanged.
        /// </summary>
        public static string AdicionarZeros(string valor)
        {
            while (valor.Length < 10)
            {
                valor = "0" + valor;
            }
            return valor;
        }

        /// <summary>
        /// Holds the unit id with a locker id that tbInserirCodigo_KeyUp rewrites in place to its
        /// numeric form for matching.
        /// </summary>
        public class UnidadeAuxiliar
        {
            public int unidadeId { get; set; }
            public string armarioId { get; set; }
        }
    }
}
