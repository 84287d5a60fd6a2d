/*
 * Identifies a module by cond, modulo, ip and token, with nullable ultimo_evento and
 * ultima_integracao timestamps. Most *Post classes carry one of these beside their Request.
 */
using Integrador.Sincronismo;
using Newtonsoft.Json;
using System;

namespace Integrador.Sincronismo.Models
{
    public class IcaModulo
    {
        public int cond { get; set; }
        public int modulo { get; set; }
        public string ip { get; set; }
        public string token { get; set; }
        public DateTime? ultimo_evento { get; set; }
        public DateTime? ultima_integracao { get; set; }
    }
}
