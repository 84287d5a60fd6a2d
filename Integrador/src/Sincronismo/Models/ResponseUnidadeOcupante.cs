/*
 * ResponseUnidadeOcupante wraps a numeroRegistro and a list of UnidadeOcupante. Each entry ties a
 * unidade to an optional ocupante and ocupante_visitante, with ocupacao, liberacao and update
 * dates.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseUnidadeOcupante
    {
        public int numeroRegistro { get; set; }
        public List<UnidadeOcupante> listaUnidadeOcupante { get; set; }

        /// <summary>
        /// The parameter is named listaUnidade, but its value is stored in listaUnidadeOcupante.
        /// </summary>
        public ResponseUnidadeOcupante(int numeroRegistro, List<UnidadeOcupante> listaUnidade)
        {
            this.numeroRegistro = numeroRegistro;
            listaUnidadeOcupante = listaUnidade;
        }

        public ResponseUnidadeOcupante()
        {
        }
    }

    public class UnidadeOcupante
    {
        public int unidade_ocupante { get; set; }
        public int unidade { get; set; }
        public int? ocupante { get; set; }
        public int? ocupante_visitante { get; set; }
        public DateTime? dt_ocupacao { get; set; }
        public DateTime? dt_liberacao { get; set; }
        public DateTime? dt_update { get; set; }
        /// <summary>
        /// dt_hora is the only non-nullable date here, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime dt_hora { get; set; }
    }
}
