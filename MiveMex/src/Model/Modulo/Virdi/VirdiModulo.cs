/*
 * Settings of a module whose Tipo can be changed. Tipo starts at VIRDI_CONTROLADORA, and the
 * module adds a terminal id.
 */
namespace MiveMex.Model.Modulo.Virdi
{
    public class VirdiModulo : IModulo
    {
        public Enumeration.ModuloTipo Tipo { get; set; } = Enumeration.ModuloTipo.VIRDI_CONTROLADORA; 

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public int TerminalId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        protected VirdiModulo() { }
        public VirdiModulo(string ip, string porta, int moduloId, int terminalId, bool validacaoOnline, int tipoModulo)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.TerminalId = terminalId;
            this.ValidacaoOnline = validacaoOnline;
            // The cast accepts any int, even one that matches no ModuloTipo member, and it
            // replaces the VIRDI_CONTROLADORA default.
            this.Tipo = (Enumeration.ModuloTipo)tipoModulo;
        }

        /// <summary>
        /// Returns a fresh instance on each read, built by the protected constructor, so Tipo is
        /// VIRDI_CONTROLADORA and every other field keeps its default.
        /// </summary>
        public static VirdiModulo Empty
        {
            get { return new VirdiModulo(); }
        }
    }
}
