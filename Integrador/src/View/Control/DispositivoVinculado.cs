/*
 * Holds one linked device's display fields; the QR code element is shown only when Tipo equals 8.
 */
using System.Windows;

namespace Integrador.View.Control
{
    public class DispositivoVinculado
    {
        public string Icone { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string Serial { get; set; }
        public int Tipo { get; set; }
        public int IdLocal { get; set; }
        public Visibility QrCodeVisible => Tipo == 8 ? Visibility.Visible : Visibility.Collapsed;
    }
}
