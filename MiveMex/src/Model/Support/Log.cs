/*
 * Log entry tying a message text and a timestamp to the module it concerns; the constructor sets
 * all three.
 */
using MiveMex.Model.Modulo;
using System;

namespace MiveMex.Model.Support
{
    class Log
    {        
        public IModulo Modulo { get; set; }
        public string Texto { get; set; }
        public DateTime data { get; set; }

        public Log(IModulo modulo, string texto, DateTime data)
        {
            Modulo = modulo;
            Texto = texto;
            this.data = data;
        }
    }
}
