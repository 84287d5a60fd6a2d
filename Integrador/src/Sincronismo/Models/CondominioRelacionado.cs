/*
 * ResponseCondominioRelacionado carries a numeroRegistro and a list of CondominioRelacionado. Each
 * entry has its condominio id, nome and nome_curto, an optional cond_pai and nullable oculto and
 * ativo flags.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{

    public class ResponseCondominioRelacionado
    {
        public int numeroRegistro { get; set; }
        public List<CondominioRelacionado> listaCondominioRelacionado { get; set; }

        /// <summary>
        /// Stores both values exactly as given; numeroRegistro is set separately from the list, so
        /// nothing here ties it to the list's Count.
        /// </summary>
        public ResponseCondominioRelacionado(int numeroRegistro, List<CondominioRelacionado> listaCondominioRelacionado)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaCondominioRelacionado = listaCondominioRelacionado;
        }

        public ResponseCondominioRelacionado()
        {
        }
    }

    public class CondominioRelacionado
    {
        public int condominio { get; set; }
        public string nome { get; set; }
        public string nome_curto { get; set; }
        /// <summary>
        /// cond_pai is null when no parent id is given.
        /// </summary>
        public int? cond_pai { get; set; }
        public bool? oculto { get; set; }
        public bool? ativo { get; set; }
    }
}
