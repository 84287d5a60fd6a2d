/*
 * ResponseBloco carries a numeroRegistro and a list of Bloco, each with its condominio id, own id,
 * nome, nome_ca, an int tipo and an ativo flag.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseBloco
    {
        public int numeroRegistro { get; set; }
        public List<Bloco> listaBloco { get; set; }

        /// <summary>
        /// Keeps the list reference given, and a null list stays null.
        /// </summary>
        public ResponseBloco(int numeroRegistro, List<Bloco> listaBloco)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaBloco = listaBloco;
        }

        public ResponseBloco()
        {
        }
    }

    public class Bloco
    {
        public int condominio { get; set; }
        public int bloco { get; set; }
        public string nome { get; set; }
        public string nome_ca { get; set; }
        public int tipo { get; set; }
        public bool ativo { get; set; }
    }
}
