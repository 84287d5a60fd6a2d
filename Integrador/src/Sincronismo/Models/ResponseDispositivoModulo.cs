/*
 * Defines ResponseDispositivoModulo, which wraps a numeroRegistro value, an optional proximoId and
 * a list of DispositivoModulo rows.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseDispositivoModulo
    {
        public int numeroRegistro { get; set; } //Número de registro retornado

        public int? proximoId { get; set; } //Id do proximo item 

        public List<DispositivoModulo> listaDispositivoModulo { get; set; }
        /// <summary>
        /// Sets only the count and the list, by reference. proximoId stays null unless assigned
        /// afterwards.
        /// </summary>
        public ResponseDispositivoModulo(int numeroRegistro, List<DispositivoModulo> listaDispositivoModulo)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaDispositivoModulo = listaDispositivoModulo;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and both proximoId and listaDispositivoModulo null.
        /// </summary>
        public ResponseDispositivoModulo()
        {
        }
    }
}
