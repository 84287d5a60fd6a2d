/*
 * Pairs an integer count with a list of Visitante records.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseVisitante
    {
        public int numeroRegistro { get; set; }
        public List<Visitante> listaVisitante { get; set; }

        public ResponseVisitante(int numeroRegistro, List<Visitante> listaVisitante)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaVisitante = listaVisitante;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaVisitante null, so readers must check the list
        /// before using it.
        /// </summary>
        public ResponseVisitante()
        {
        }
    }
}
