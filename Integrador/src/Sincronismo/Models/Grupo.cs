/*
 * Holds one group's settings keyed by ica_grupo and cond, including manufacturer ids, an
 * antipassback mode and time, and optional flags.
 */
namespace Integrador.Sincronismo.Models
{
    public class Grupo
    {
        public int ica_grupo { get; set; }
        public int cond { get; set; }
        public string nome { get; set; }
        public bool ativo { get; set; }
        public bool? visitante { get; set; }
        public int fabricante { get; set; }
        public int cadastradora_fabricante { get; set; }
        /// <summary>
        /// Declared short here, while ReceptorSaida.antipassback is int?. Copying from
        /// ReceptorSaida therefore needs a null check and an explicit cast.
        /// </summary>
        public short antipassback { get; set; }
        /// <summary>
        /// Nullable double, with the same type as ReceptorSaida.tempo_antipassback.
        /// </summary>
        public double? tempo_antipassback { get; set; }
        public string receptor_tipo { get; set; }
        public bool? baixa_cofre { get; set; }
        public string identificador { get; set; }
        public bool? aciona_rele { get; set; }
        public string validade_n { get; set; }

    }

}
