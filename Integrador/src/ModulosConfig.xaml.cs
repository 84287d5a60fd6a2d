/*
 * Code-behind for a WPF panel that lists the current condominium's modules, filters them and opens
 * their web pages or a status window. CarregarModulos rebuilds the shared listaDeModulos from the
 * database and binds it to the list view. It runs on a search button click, on checking the active
 * box, on visibility changes, after a status window reports a saved module and 300 ms after the
 * last keystroke in the search box. ArrumaTamanhoModulos recomputes column widths whenever the
 * list view resizes. The web-page buttons read the loaded rows and launch one browser page per IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MiveMex.DB;
using MiveMex.DB.Model;
using Newtonsoft.Json;
using System.Timers;
using System.Diagnostics;
using MiveMex.DB.Repository;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para ModulosConfig.xaml
    /// </summary>
    public partial class ModulosConfig : UserControl
    {
        /// <summary>
        /// Debounce timer for the search box: each keystroke restarts it, so modules reload only
        /// after typing pauses for 300 ms.
        /// </summary>
        Timer timerBusca = new Timer() { Interval = 300 };

        public ModulosConfig()
        {
            InitializeComponent();
            cbAtivo.IsChecked = true;
            ArrumaTamanhoModulos(lvModulos);
            timerBusca.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the reload is marshalled to the UI thread,
        /// which owns the controls and the ItemsSource.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Disabling here makes the timer fire once per pause instead of repeating every 300
            // ms.
            timerBusca.Enabled = false;
            Dispatcher.Invoke(() =>
            {
                CarregarModulos();

            });
        }

        /// <summary>
        /// Flat row bound to the list view, holding one module joined with its type name.
        /// </summary>
        public class ModuloRow
        {
            public string Nome { get; set; }
            public string Tipo { get; set; }
            public string Firmware { get; set; }
            public string Ip { get; set; }
            public int Porta { get; set; }
            public DateTime? UltimoEvento { get; set; }
            public bool BoolAtivo { get; set; }
            public string Ativo
            {
                get
                {
                    return BoolAtivo ? "Sim" : "Não";
                }
            }
            public int Id { get; set; }
            public string Senha { get; set; }
        }
        /// <summary>
        /// Inner-joins modules with their types on the type id, so a module whose type id matches
        /// no type is dropped. It keeps rows whose active flag equals the checkbox state and whose
        /// condominium is GlobalVariables.ID_CONDOMINIO.
        /// </summary>
        public void CarregarModulos()
        {
            using (var contexto = new IntegradorDbContext())
            {


                listaDeModulos = contexto.Modulo.Join(contexto.ModuloTipo,
                    modulo => modulo.modulo_tipo_id,
                    moduloTipo => moduloTipo.modulo_tipo,
                    (modulo, moduloTipo) => new { modulo, moduloTipo })
                    .Where(h => h.modulo.ativo == cbAtivo.IsChecked && h.modulo.condominio_id == GlobalVariables.ID_CONDOMINIO)
                    .Select(h => new ModuloRow
                    {
                        Nome = h.modulo.nome,
                        Tipo = h.moduloTipo.nome,
                        Ip = h.modulo.ip,
                        Porta = h.modulo.porta,
                        Firmware = h.modulo.firmware,
                        UltimoEvento = h.modulo.data_ultima_interacao,
                        BoolAtivo = h.modulo.ativo,
                        Id = h.modulo.modulo,
                        Senha = h.modulo.senha
                    }).ToList();

                // The text filter runs in memory after ToList and keeps a row when its name or IP
                // contains the search text, ignoring case.
                if (!string.IsNullOrWhiteSpace(tbPesquisa.Text))
                    listaDeModulos = listaDeModulos.Where(x => x.Nome.ToLower().Contains(tbPesquisa.Text.ToLower()) || x.Ip.ToLower().Contains(tbPesquisa.Text.ToLower())).ToList();

                lvModulos.ItemsSource = listaDeModulos;
            }
        }

        /// <summary>
        /// Gives columns 1–6 fixed or proportional widths, then gives column 0 what is left.
        /// Example with seven columns, ActualWidth 1017 and a 17 px scrollbar: the working width is
        /// 1000, columns 1–6 get 140, 140, 100, 100, 180 and 80, and column 0 gets 1000 − 45 − 740
        /// = 215.
        /// </summary>
        public void ArrumaTamanhoModulos(ListView listView)
        {
            GridView gridView = listView.View as GridView;
            var workingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double percentualDescricao = 0.14;
            double percentualTipo = 0.14;
            double percentualFirmware = 0.1;
            double percentualIp = 0.18;


            // Before the first layout ActualWidth is 0, so the call from the constructor returns
            // here, and SizeChanged does the first real sizing.
            if (workingWidth < 0)
                return;

            gridView.Columns[1].Width = workingWidth * percentualDescricao;
            gridView.Columns[2].Width = workingWidth * percentualTipo;
            gridView.Columns[3].Width = workingWidth * percentualFirmware;
            gridView.Columns[4].Width = 100;
            gridView.Columns[5].Width = workingWidth * percentualIp;
            gridView.Columns[6].Width = 80;

            var restanteWorkingWidth = listView.ActualWidth - System.Windows.SystemParameters.VerticalScrollBarWidth;
            restanteWorkingWidth -= 45;
            for (int i = 1; i < gridView.Columns.Count; i++) // inicia do 1 pois a coluna 0 é a que esta com proporção
            {
                // Uses Width, which already holds the values set above, rather than ActualWidth,
                // which may still hold the previous layout's values.
                restanteWorkingWidth -= gridView.Columns[i].Width;
            }

            // When the fixed columns already use the whole width, column 0 keeps its previous
            // width.
            if (restanteWorkingWidth < 0)
                return;

            gridView.Columns[0].Width = restanteWorkingWidth;
        }

        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CarregarModulos();
        }

        private void LvModulos_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrumaTamanhoModulos(sender as ListView);
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var itemDalistview = ((ListViewItem)sender).Content as ModuloRow;

            if (itemDalistview == null)
                return;

            // The status window gets the row's module id, and a saved module triggers a reload of
            // the list.
            var moduloStatus = new ModuloStatus(itemDalistview.Id);
            moduloStatus.ModuloCadastrado += ModuloJanela_ModuloCadastrado;
            moduloStatus.Owner = Application.Current.MainWindow;
            moduloStatus.Show();
        }


        private void ModuloJanela_ModuloCadastrado(Modulo modulo)
        {
            CarregarModulos();
        }

        private void TbPesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            timerBusca.Enabled = false;
            timerBusca.Enabled = true;
        }

        private void CbAtivo_Checked(object sender, RoutedEventArgs e)
        {
            CarregarModulos();
        }

        private void AdicionarModulo_Click(object sender, RoutedEventArgs e)
        {
            // A null id opens the status window for creating a new module.
            var novoModulo = new ModuloStatus(null);
            novoModulo.Owner = Application.Current.MainWindow;
            novoModulo.Show();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CarregarModulos();
        }

        private void btLimpar_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text restarts the debounce timer and checking the box raises Checked,
            // so the list reloads through those handlers when either value changes.
            tbPesquisa.Text = "";
            cbAtivo.IsChecked = true;
        }

        /// <summary>
        /// Shared result of the last CarregarModulos, already filtered by the search text, and the
        /// source for the open-all button.
        /// </summary>
        private List<ModuloRow> listaDeModulos = new List<ModuloRow>();

        private void BtAbrirWebView_Click(object sender, RoutedEventArgs e)
        {
            var procurasProntuarioPossui = listaDeModulos
                .Select(itemDalista => itemDalista.Ip)
                .ToList();
            AbrirWebEquipamentos(procurasProntuarioPossui);
        }

        /// <summary>
        /// UseShellExecute lets the OS open each http URL with the default browser, one process per
        /// IP.
        /// </summary>
        private void AbrirWebEquipamentos(List<string> listaIps)
        {
            foreach (var ip in listaIps)
            {
                var url = "http://" + ip;
                var psi = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
        }

        private void lvModulos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void AbrirWebListview_Click(object sender, RoutedEventArgs e)
        {

            // The row comes from the clicked button's DataContext; its password, when set, is put
            // on the clipboard before its page opens.
            var agendaRow = (sender as Button).DataContext as ModuloRow;
            var listaItems = new List<string>() { agendaRow.Ip };
            if (!string.IsNullOrEmpty(agendaRow.Senha))
                Clipboard.SetText(agendaRow.Senha);
            AbrirWebEquipamentos(listaItems);
        }
    }
}
