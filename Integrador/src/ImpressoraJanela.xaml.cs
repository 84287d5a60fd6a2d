/*
 * Code-behind for a window that only loads its XAML layout and has no logic of its own.
 */
using System.IO.Ports;
using System.Windows;
using MiveMex.DB.Model;
using MiveMex.Support;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para ImpressoraJanela.xaml
    /// </summary>
    public partial class ImpressoraJanela : Window
    {
        public ImpressoraJanela()
        {
            InitializeComponent();
        }
    }
}
