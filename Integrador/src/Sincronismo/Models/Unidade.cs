/*
 * Defines ResponseUnidade, which wraps a numeroRegistro value and a list of Unidade rows, and the
 * Unidade record. Unidade has a required unidade, bloco, status and tipo, with nullable parent,
 * parking, mail and other settings. No relationships or limits between fields are enforced here.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseUnidade
    {
        public int numeroRegistro { get; set; } //Número de registro retornado

        public List<Unidade> listaUnidade { get; set; }

        /// <summary>
        /// Stores both arguments as given, keeping the list by reference, and accepts null.
        /// </summary>
        public ResponseUnidade(int numeroRegistro, List<Unidade> listaUnidade)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaUnidade = listaUnidade;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaUnidade null.
        /// </summary>
        public ResponseUnidade()
        {
        }
    }
    public class Unidade
    {
        public int? cond { get; set; }
        public int unidade { get; set; }
        public int bloco { get; set; }
        public int? pai { get; set; }
        public int? unidade_locadora { get; set; }
        public string nome { get; set; }
        public string nome_ca { get; set; }
        public string ordem { get; set; }
        public bool ativo { get; set; } // Unidade.Ativo == false excluir no integrador
        /// <summary>
        /// status and tipo are plain ints that read 0 when unset, unlike the nullable settings
        /// below.
        /// </summary>
        public int status { get; set; }
        public int tipo { get; set; }
        /// <summary>
        /// Both counts are nullable, and nothing here keeps vagas_ocupadas at or below total_vagas.
        /// </summary>
        public int? total_vagas { get; set; }
        public int? vagas_ocupadas { get; set; }
        public string armario { get; set; }
        public bool? tem_correspondencia { get; set; }
        public bool? inadimplente { get; set; }
        public string observacao { get; set; }
        public bool? interfonar { get; set; }
        public int? totem_liberacao_modo { get; set; }
    }
}
