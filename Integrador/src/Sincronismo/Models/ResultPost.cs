/*
 * Holds a boolean result and an optional EventoID.
 */
namespace Integrador.Sincronismo.Models
{
    public class ResultPost
    {
        public bool result { get; set; }
        public int? EventoID { get; set; }
    }

}
