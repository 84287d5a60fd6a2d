/*
 * Defines ResponseMoradorModulo, which wraps a numeroRegistro value and a list of MoradorModulo
 * rows, and the MoradorModulo record. That record ties a morador or visitante to a modulo_id with
 * two user identifiers.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseMoradorModulo
    {
        public int numeroRegistro { get; set; } //Número de registro retornado

        public List<MoradorModulo> listaMoradorModulo { get; set; }

        /// <summary>
        /// Stores both arguments as given. The list is kept by reference, and null is accepted.
        /// </summary>
        public ResponseMoradorModulo(int numeroRegistro, List<MoradorModulo> listaMoradorModulo)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaMoradorModulo = listaMoradorModulo;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaMoradorModulo null.
        /// </summary>
        public ResponseMoradorModulo()
        {
        }
    }
    public class MoradorModulo
    {
        public int morador_modulo { get; set; }
        public int cond { get; set; }
        /// <summary>
        /// A non-nullable long that reads 0 when unset, held beside a separate string user_id.
        /// </summary>
        public long userid_controlid { get; set; }
        /// <summary>
        /// morador and visitante are both nullable, and nothing here requires exactly one of them
        /// to be set.
        /// </summary>
        public int? morador { get; set; }
        public int? visitante { get; set; }
        public int? modulo_id { get; set; }
        public int? autorizacao_acesso { get; set; }
        public string user_id { get; set; }
    }
}
