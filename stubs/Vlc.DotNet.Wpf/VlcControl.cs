// Stand-in for the VLC video player control (Vlc.DotNet.Wpf), which no registry here serves: a plain control with
// the members that the Integrador windows use; it plays nothing.
using System.Windows.Controls;

namespace Vlc.DotNet.Wpf
{
    public class VlcControl : UserControl
    {
    }
}
