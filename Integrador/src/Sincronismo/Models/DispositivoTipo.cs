/*
 * Pairs a numeric ica_dispositivo_tipo key with a nome string.
 */
namespace Integrador.Sincronismo.Models
{
    public class DispositivoTipo
    {
        public int ica_dispositivo_tipo { get; set; }
        public string nome { get; set; }
    }

}
