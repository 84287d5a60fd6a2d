/*
 * Search result entry holding an id, a display name and the kind of record it is. The
 * four-argument constructor chains to the three-argument one and also attaches a Visitante, which
 * otherwise stays null.
 */
using MiveMex.DB.Model;

namespace MiveMex.Model.Support
{
    public class BuscaItem
    {
        public int Id { get; set; }
        public string Nome { get; set; }

        public enum BuscaTipo
        {
            MORADOR,
            UNIDADE,
            AREA,
            CONDOMINIO
        }

        public BuscaTipo Tipo { get; set; }

        public BuscaItem(int id, string nome, BuscaTipo tipo)
        {
            this.Id = id;
            this.Nome = nome;
            this.Tipo = tipo;
        }

        public BuscaItem(int id, string nome, BuscaTipo tipo, Visitante visitante) : this(id, nome, tipo)
        {            
            this.Visitante = visitante;
        }

        public Visitante Visitante { get; set; }
    }
}
