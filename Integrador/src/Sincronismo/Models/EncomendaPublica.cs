/*
 * EncomendaPublica holds ids, timestamps, two recording paths, a status and an optional
 * ocorrencia. EncomendaPublicaPost pairs a Request with a list of them, and
 * RetornoEncomendaPublica returns one sucesso flag.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class EncomendaPublica
    {
        public int encomenda_publica { get; set; }        
        public DateTime dt_hora { get; set; }
        /// <summary>
        /// dt_update and dt_fim are nullable, while dt_hora is not, so an unset dt_hora reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? dt_update { get; set; }
        public DateTime? dt_fim { get; set; }
        public int cond { get; set; }
        public string path_gravacao { get; set; }
        public string path_gravacao2 { get; set; }
        public int status { get; set; }
        public int? ocorrencia { get; set; }
    }


    public class EncomendaPublicaPost
    {
        public Request request { get; set; }
        public List<EncomendaPublica> ListEncomendaPublica { get; set; }       
    }

    public class RetornoEncomendaPublica
    {
        public bool sucesso { get; set; }
    }
}
