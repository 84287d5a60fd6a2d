/*
 * Holds one location reading: a module id and name, latitude, longitude, altitude and speed as
 * strings, and three separate DateTime stamps.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class Localizacao
    {
        /// <summary>
        /// rota, hora, sentido and diaSemana start as fixed two-letter strings instead of null.
        /// </summary>
        public string rota { get; set; } = "rr";
        public int modulo { get; set; }
        public string moduloNome { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public int localizacao { get; set; }
        public string altitude { get; set; }
        public string velocidade { get; set; }
        /// <summary>
        /// Non-nullable, so each of the three stamps is DateTime.MinValue when unset.
        /// </summary>
        public DateTime horarioGPS { get; set; }
        public DateTime horarioModulo { get; set; }
        public DateTime horarioEvento { get; set; }
        public string hora { get; set; } = "hh";
        public string sentido { get; set; } = "ss";
        public string diaSemana { get; set; } = "dd";
    }

}
