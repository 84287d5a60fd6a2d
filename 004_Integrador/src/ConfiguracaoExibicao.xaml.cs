using System.Windows;
using System.Windows.Controls;

namespace Integrador
{
    public partial class ConfiguracaoExibicao : UserControl
    {
        /// <summary>
        /// One instance is reused, so going back to the modules page keeps its state.
        /// </summary>
        public readonly ModulosConfig _rotaModulosConfig = new ModulosConfig();

        public ConfiguracaoExibicao()
        {
            InitializeComponent();
            // The modules page is shown at start, so its toggle starts checked to match.
            btModulos.IsChecked = true;
            NavigationTo(_rotaModulosConfig);
        }

        public void NavigationTo(UserControl page)
        {
            ContenteNavigation.Content = page;
        }

        private void Configuracoes_Click(object sender, RoutedEventArgs e)
        {
            // Opened modal over the main window; the page shown here is left as it is.
            new Configuracoes("", false, false, true) { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        private void BtModulos_Click(object sender, RoutedEventArgs e)
        {
            NavigationTo(_rotaModulosConfig);
        }
    }
}
