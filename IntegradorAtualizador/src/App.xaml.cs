using System.Windows;

namespace IntegradorAtualizador
{
    public partial class App : Application
    {
    }
}
