/*
 * Settings of a module whose Tipo is fixed to INTELBRAS_CONTROLADORA, with no credential fields.
 */
namespace MiveMex.Model.Modulo.Intelbras
{
    public class IntelbrasControladora : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.INTELBRAS_CONTROLADORA; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Takes just the ip, port and module id, so ValidacaoOnline stays false and the server
        /// fields stay null until set.
        /// </summary>
        public IntelbrasControladora(string ip, string porta, int moduloId)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
        }
    }
}
