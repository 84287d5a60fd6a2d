/*
 * Model for a Virdi biometric terminal. It keeps its own copies of address, port, module id,
 * terminal id and online flag besides forwarding them to the VirdiModulo base.
 */
namespace MiveMex.Model.Modulo.Virdi
{
   public class VirdiBiometria : VirdiModulo
    {
        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public int TerminalId { get; set; }

        public Enumeration.ModuloTipo Tipo { get; set; } = Enumeration.ModuloTipo.VIRDI_BIOMETRIA;

        private VirdiBiometria() : base() { }
        /// <summary>
        /// Each read builds a new blank instance through the private constructor.
        /// </summary>
        public static VirdiBiometria Empty => new VirdiBiometria();

        /// <summary>
        /// tipoModulo goes only to the base; Tipo here stays VIRDI_BIOMETRIA unless assigned.
        /// </summary>
        public VirdiBiometria(string ip, string porta, int moduloId, int terminalId, bool validacaoOnline, int tipoModulo) : base(ip, porta, moduloId, terminalId, validacaoOnline, tipoModulo)
        {
            Ip = ip;
            Porta = porta;
            ModuloId = moduloId;
            TerminalId = terminalId;
            ValidacaoOnline = validacaoOnline;
           
        }
    }
}
