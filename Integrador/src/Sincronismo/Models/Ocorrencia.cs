/*
 * Defines ResponseOcorrencia, which wraps a numeroRegistro value, an optional proximoId and a list
 * of Ocorrencia rows, and the Ocorrencia record. Nearly every field of Ocorrencia is nullable
 * except its key, and finalizada starts as false.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseOcorrencia
    {
        public int numeroRegistro { get; set; } //Número de registro retornado
        /// <summary>
        /// Neither constructor sets this, so it stays null unless assigned afterwards.
        /// </summary>
        public int? proximoId { get; set; }

        public List<Ocorrencia> listaOcorrencia { get; set; }

        /// <summary>
        /// Stores both arguments as given, keeping the list by reference.
        /// </summary>
        public ResponseOcorrencia(int numeroRegistro, List<Ocorrencia> listaOcorrencia)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaOcorrencia = listaOcorrencia;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and both proximoId and listaOcorrencia null.
        /// </summary>
        public ResponseOcorrencia()
        {
        }
    }
    public class Ocorrencia
    {
        public int ocorrencia { get; set; }
        public int? visitante { get; set; }
        public int? unidade { get; set; }
        public int? morador { get; set; }
        public int? dispositivo { get; set; }
        public int? area { get; set; }
        public int? condominio { get; set; }
        /// <summary>
        /// Both times are nullable, and nothing checks that dt_saida follows dt_chegada.
        /// </summary>
        public DateTime? dt_chegada { get; set; }
        public DateTime? dt_saida { get; set; }
        public int? pessoa { get; set; }
        public int? pessoa_registro_retirada { get; set; }
        public string cracha { get; set; }
        public string autorizado_por { get; set; }
        public bool? notificar { get; set; }
        public int? condominio_origem { get; set; }
        /// <summary>
        /// Defaults to false instead of null, though null can still be assigned.
        /// </summary>
        public bool? finalizada { get; set; } = false;
    }

}
