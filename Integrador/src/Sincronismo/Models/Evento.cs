/*
 * Holds one event as pairs of numeric ids and name strings, such as Receptor/ReceptorNome,
 * Saida/SaidaNome and Morador/MoradorNome. It also carries block and unit names, serial data and
 * optional links to Ocorrencia, Visitante and AutorizacaoAcesso.
 */
namespace Integrador.Sincronismo.Models
{
    public class Evento
    {
        /// <summary>
        /// Nullable, so an event can exist before it has an id; ResultPost names its id EventoID,
        /// with different casing.
        /// </summary>
        public int? EventoId { get; set; }
        public int Receptor { get; set; }
        public string ReceptorNome { get; set; }
        public int? Modulo { get; set; }
        public int Saida { get; set; }
        public string SaidaNome { get; set; }
        public int? Morador { get; set; }
        public string MoradorNome { get; set; }
        public string BlocoNome { get; set; }
        public string UnidadeNome { get; set; }
        public int Dispositivo { get; set; }
        public string TipoEvento { get; set; }
        /// <summary>
        /// A string, not a DateTime, so no format is checked or parsed here.
        /// </summary>
        public string DataHoraEvento { get; set; }
        public string evento { get; set; }
        public string Serial { get; set; }
        public int? SerialTipo { get; set; }
        public int? ReceptorNumero { get; set; }
        public string ReceptorTipo { get; set; }
        public int? SaidaNumero { get; set; }
        public int? Ocorrencia { get; set; }
        public int? MoradorAcionamento { get; set; }
        public int? Visitante { get; set; }
        public int? AutorizacaoAcesso { get; set; }
        public bool? Emprestimo { get; set; }
        /// <summary>
        /// Defaults to true, so a new Evento is flagged true unless changed. It stays nullable and
        /// can still be set to null.
        /// </summary>
        public bool? TempoReal { get; set; } = true;
    }
}
