/*
 * Wraps a numeroRegistro and a list of Dispositivo. The two-argument constructor stores both as
 * given, and the empty one leaves them at 0 and null.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseDispositivo
    {
        public int numeroRegistro { get; set; }
        public List<Dispositivo> listaDispositivo { get; set; }        

        public ResponseDispositivo(int numeroRegistro, List<Dispositivo> listaDispositivo)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaDispositivo = listaDispositivo;
        }

        public ResponseDispositivo()
        {
        }
    }
}
