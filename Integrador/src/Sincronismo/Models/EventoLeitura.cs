namespace Integrador.Sincronismo.Models
{
    /// <summary>
    /// Minimal read payload holding only the event text and the serial.
    /// </summary>
    public class EventoLeitura
    {
        public string evento { get; set; }
        public string serial { get; set; }
    }

}
