/*
 * Wraps a date and time kept as a plain string; no parsing happens here.
 */
namespace Integrador.Sincronismo.Models
{
    public class DataHora
    {
        public string dataHora { get; set; }
    }
}
