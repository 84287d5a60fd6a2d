/*
 * Configuration panel whose content area swaps between pages; it opens on the modules page with
 * its toggle checked, and a button opens a modal settings dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace Integrador
{
    public partial class ConfiguracaoExibicao : UserControl
    {
        /// <summary>
        /// One instance is reused, so going back to modules shows the same page rather than a new
        /// one.
        /// </summary>
        public readonly ModulosConfig _rotaModulosConfig = new ModulosConfig();

        public ConfiguracaoExibicao()
        {
            InitializeComponent();
            btModulos.IsChecked = true;
            NavigationTo(_rotaModulosConfig);
        }

        public void NavigationTo(UserControl page)
        {
            ContenteNavigation.Content = page;
        }

        private void Configuracoes_Click(object sender, RoutedEventArgs e)
        {
            // The settings window (config.json and the offline flag), modal; the running program takes the saved values.
            new MiveMex.Configuracoes(null).ShowDialog();
        }

        private void BtModulos_Click(object sender, RoutedEventArgs e)
        {
            NavigationTo(_rotaModulosConfig);
        }
    }
}
