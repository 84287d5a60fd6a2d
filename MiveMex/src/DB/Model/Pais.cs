/*
 * Entity for a country row, keyed by the string pais. The caller must supply pais because
 * DatabaseGenerated None stops the store from generating it, and nome holds the name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Pais
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public string pais { get; set; }
        public string nome { get; set; }

        public Pais() { }

        public Pais(string pais, string nome)
        {
            this.pais = pais;
            this.nome = nome;
        }
    }
}
