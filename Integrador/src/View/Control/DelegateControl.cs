/*
 * Declares void delegates that carry a bool, a double, an int or a WPF Image control
 * (System.Windows.Controls.Image).
 */
using MiveMex;
using MiveMex.Enumeration;
using System.Windows.Controls;

namespace Integrador.View.Control
{
    public delegate void SliderAtivo(bool isActive);
    public delegate void CropAdonerAtivo(bool isActive);
    public delegate void SliderValueChange(double scale);
    public delegate void NovaFotoPreview(Image imgPreview);
    public delegate void RetornoImagem(int Height);
}
