/*
 * Holds a unidade id, a nullable tem_correspondencia flag and an observacao string.
 */
namespace Integrador.Sincronismo.Models
{
    public class UnidadePost
    {
        public int unidade { get; set; }
        public bool? tem_correspondencia { get; set; }
        public string observacao { get; set; }
    }
}
