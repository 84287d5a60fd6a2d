namespace Integrador.Sincronismo.Models
{
    /// <summary>
    /// Envelope for an EventoLeitura tied to a module.
    /// </summary>
    public class EventoLeituraPost
    {
        public Request request { get; set; }
        public EventoLeitura eventoLeitura { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
