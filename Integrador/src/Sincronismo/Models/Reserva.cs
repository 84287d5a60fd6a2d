/*
 * ResponseReserva carries a numeroRegistro and a list of Reserva. Each Reserva holds recurso,
 * unidade and morador ids, a dt_ini to dt_fim span, status, num_convidado and ativo, plus
 * pessoa_exc and dt_exclusao fields.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseReserva
    {
        public int numeroRegistro { get; set; }
        public List<Reserva> listaReserva { get; set; }

        /// <summary>
        /// Stores the list reference as given, so later changes to that list also show up here.
        /// </summary>
        public ResponseReserva(int numeroRegistro, List<Reserva> listaReserva)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaReserva = listaReserva;
        }

        public ResponseReserva()
        {
        }
    }

    public class Reserva
    {
        public int reserva { get; set; }        
        public int? cond { get; set; }
        public int recurso { get; set; }
        public int? unidade { get; set; }
        public int? morador { get; set; }
        public int? periodo_tipo { get; set; }
        /// <summary>
        /// dt_ini and dt_fim are required values, and nothing in this class keeps dt_fim after
        /// dt_ini.
        /// </summary>
        public DateTime dt_ini { get; set; }
        public DateTime dt_fim { get; set; }
        public int? status_reserva { get; set; }
        public int? num_convidado { get; set; }
        public bool? ativo { get; set; }
        public int? pessoa { get; set; }
        public int? pessoa_exc { get; set; }
        public DateTime? dt_exclusao { get; set; }
    }
}
