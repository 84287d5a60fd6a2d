/*
 * Holds two strings, pais and nome, with no other logic.
 */
namespace Integrador.Sincronismo.Models
{
    public class Pais
    {
        public string pais { get; set; }
        public string nome { get; set; }
    }
}
