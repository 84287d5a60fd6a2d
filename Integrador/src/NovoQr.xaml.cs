/*
 * Shows the active printer modules of the current condominium in a list view and, when a row's
 * print button is clicked, closes the hosting window and raises Imprimir with dispIdLocal and that
 * printer's module id. The constructor first counts matching printers and loads the list only when
 * there is at least one, so the list is read from the database twice.
 */
using MiveMex.DB;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiveMex.Support;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para NovoQr.xaml
    /// </summary>
    public partial class NovoQr : UserControl
    {
        /// <summary>
        /// Only read here, as the first argument passed to Imprimir.
        /// </summary>
        public int dispIdLocal { get; set; }

        public event Imprimir Imprimir;

        public class ImpressoraRow
        {
            public int ModuloId { get; set; }
            public string Nome { get; set; }

        }

        /// <summary>
        /// Stays null when the constructor finds no printers, leaving lvImpressora without an
        /// ItemsSource.
        /// </summary>
        private SortableBindingList<ImpressoraRow> listaImpressoras;

        public NovoQr()
        {
            InitializeComponent();
            using (var db = new IntegradorDbContext())
            {
                // With a count of zero, CarregarImpressoras is skipped, so its no-printers message
                // is not shown either.
                var impressoras = db.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)MiveMex.Enumeration.ModuloTipo.IMPRESSORA).ToList().Count;
                if (impressoras > 0)
                {
                    CarregarImpressoras();
                }
            }
        }

        private void CarregarImpressoras()
        {
            using (var db = new IntegradorDbContext())
            {
                var impressoras = db.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)MiveMex.Enumeration.ModuloTipo.IMPRESSORA).Select(x => new ImpressoraRow()
                {
                    ModuloId = x.modulo,
                    Nome = x.nome
                }).ToList();

                // Execution continues after the message, binding an empty list.
                if (impressoras.Count == 0)
                {
                    MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Não há impressoras configuradas.", "Erro", "error", "OK");
                }

                listaImpressoras = new SortableBindingList<ImpressoraRow>();

                foreach (var impressora in impressoras)
                {
                    listaImpressoras.Add(impressora);
                }

                lvImpressora.ItemsSource = listaImpressoras;
            }
        }

        private void BtImprimir_Click(object sender, RoutedEventArgs e)
        {
            // The button takes its DataContext from its list row, so this is that row's
            // ImpressoraRow.
            ImpressoraRow impressora = (ImpressoraRow)((Button)e.Source).DataContext;

            if (impressora == null)
            {
                MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Selecione a impressora", "Erro", "error", "OK");
                return;
            }

            // The window closes before Imprimir is raised, so handlers run after it is gone.
            Window window = Window.GetWindow(this);

            if (window != null)
            {
                window.Close();
            }

            if (this.Imprimir != null)
                Imprimir(dispIdLocal, impressora.ModuloId);
        }
    }
}
