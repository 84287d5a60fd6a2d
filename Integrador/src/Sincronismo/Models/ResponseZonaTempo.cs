/*
 * ResponseZonaTempo wraps a numeroRegistro and a list of ZonaTempo. Each ZonaTempo is a window
 * from inicio to fim, marked for chosen weekdays and feriado. Optional ids bind it to a cond,
 * ica_grupo, visitante, autorizacao, saida or morador.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseZonaTempo
    {
        public int numeroRegistro { get; set; }
        public List<ZonaTempo> listaZonaTempo { get; set; }

        public ResponseZonaTempo(int numeroRegistro, List<ZonaTempo> listaZonaTempo)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaZonaTempo = listaZonaTempo;
        }

        public ResponseZonaTempo()
        {
        }
    }

    public class ZonaTempo
    {
        public int? zona_tempo { get; set; }
        public int? cond { get; set; }
        public int? ica_grupo { get; set; }
        public int? visitante { get; set; }
        public int? autorizacao { get; set; }
        public int? saida { get; set; }

        /// <summary>
        /// inicio and fim are TimeSpan values, while str_inicio and str_fim hold separate string
        /// forms; nothing here keeps each pair in step, so both must be set.
        /// </summary>
        public TimeSpan inicio { get; set; }
        public TimeSpan fim { get; set; }
        public string str_inicio { get; set; }
        public string str_fim { get; set; }

        /// <summary>
        /// Each day flag defaults to false, so no day is on until it is set.
        /// </summary>
        public bool domingo { get; set; }

        public bool segunda { get; set; }

        public bool terca { get; set; }

        public bool quarta { get; set; }

        public bool quinta { get; set; }

        public bool sexta { get; set; }

        public bool sabado { get; set; }

        public bool feriado { get; set; }

        public bool ativo { get; set; }

        public int usuario { get; set; }

        /// <summary>
        /// dt_ini and dt_fim are nullable dates that are independent of the inicio and fim times of
        /// day.
        /// </summary>
        public DateTime? dt_ini { get; set; }
        public DateTime? dt_fim { get; set; }

        public int? morador { get; set; }

    }
}
