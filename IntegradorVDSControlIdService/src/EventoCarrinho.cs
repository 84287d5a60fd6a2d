/*
 * Holds one event record; the constructor copies its eleven arguments straight into settable
 * properties, with no validation or defaulting. The class has no access modifier, so it is
 * internal and visible only inside this assembly.
 */
using System;

namespace IntegradorVDSControlIdService
{
    class EventoCarrinho
    {
        public string EventoTipo { get; set; }
        public string EventoSubTipo { get; set; }
        public DateTime DataEvento { get; set; }
        public int DispositivoTipo { get; set; }
        public string DispositivoSerial { get; set; }
        public int ModuloId { get; set; }
        public int ReceptorSaidaNumero { get; set; }
        /// <summary>
        /// The four identifiers from here down are nullable, so a caller may leave any local or
        /// remote device or resident id unset, and readers must handle null.
        /// </summary>
        public int? DispositivoIdLocal { get; set; }
        public int? DispositivoId { get; set; }
        public int? MoradorIdLocal { get; set; }
        public int? MoradorId { get; set; }

        /// <summary>
        /// Arguments map one-to-one and in order onto the properties, so swapping two arguments of
        /// the same type, such as the two int? pairs, compiles silently.
        /// </summary>
        public EventoCarrinho(string eventoTipo, string eventoSubTipo, DateTime dataEvento, int dispositivoTipo, string dispositivoSerial, int moduloId, int receptorSaidaNumero,
            int? dispositivoIdLocal, int? dispositivoId, int? moradorIdLocal, int? moradorId)
        {
            EventoTipo = eventoTipo;
            EventoSubTipo = eventoSubTipo;
            DataEvento = dataEvento;
            DispositivoTipo = dispositivoTipo;
            DispositivoSerial = dispositivoSerial;
            ModuloId = moduloId;
            ReceptorSaidaNumero = receptorSaidaNumero;
            DispositivoIdLocal = dispositivoIdLocal;
            DispositivoId = dispositivoId;
            MoradorIdLocal = moradorIdLocal;
            MoradorId = moradorId;
        }
    }
}
