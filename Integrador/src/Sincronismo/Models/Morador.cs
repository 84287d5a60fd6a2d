/*
 * Defines ResponseMorador, which wraps a numeroRegistro value and a list of Morador rows, and the
 * Morador record itself. Morador has a non-nullable unidade and tipo and nullable links to cond,
 * pessoa, veiculo and proprietario.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseMorador
    {
        public int numeroRegistro { get; set; } //Número de registro retornado

        public List<Morador> listaMorador { get; set; }

        /// <summary>
        /// Stores both arguments as given. The list is kept by reference, so later changes to the
        /// caller's list show through, and null is accepted.
        /// </summary>
        public ResponseMorador(int numeroRegistro, List<Morador> listaMorador)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaMorador = listaMorador;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaMorador null until the properties are set.
        /// </summary>
        public ResponseMorador()
        {
        }
    }
    public class Morador
    {
        public int morador { get; set; }
        public int? cond { get; set; }
        public int? pessoa { get; set; }
        public int? veiculo { get; set; }
        public int? proprietario { get; set; }
        /// <summary>
        /// unidade and tipo are plain ints, so they read 0 when unset, while the other links are
        /// nullable.
        /// </summary>
        public int unidade { get; set; }
        public int tipo { get; set; }
        public bool? ativo { get; set; }
        public int? ordem_telefone { get; set; }
        public int? origem_pessoa { get; set; }
        public int? exclusao_pessoa { get; set; }
    }
}
