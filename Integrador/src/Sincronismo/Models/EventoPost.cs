namespace Integrador.Sincronismo.Models
{
    /// <summary>
    /// Envelope for posting one Evento tied to a module.
    /// </summary>
    public class EventoPost
    {
        public Request request { get; set; }
        public Evento evento { get; set; }
        public IcaModulo modulo { get; set; }

    }
}
