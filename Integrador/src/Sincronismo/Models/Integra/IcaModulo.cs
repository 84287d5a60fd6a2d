/*
 * Holds one module's record: two integer keys, an ip and token pair, and two optional timestamps
 * that stay null until assigned.
 */
using System;

namespace Integrador.Sincronismo.Models.Integra
{
    public class IcaModulo
    {
        public int cond { get; set; }
        public int modulo { get; set; }
        public string ip { get; set; }
        public string token { get; set; }
        public Nullable<DateTime> ultimo_evento { get; set; }
        public Nullable<DateTime> ultima_integracao { get; set; }

    }
}
