/*
 * Holds the connection and configuration settings of a module whose Tipo is always
 * CONTROLADORA_CONTROLID. Its only constructor fills every setting except Status and SSL. As a
 * result, SSL starts false and Status starts at the enum's default value until they are assigned.
 */
namespace MiveMex.Model.Modulo.ControlId
{
    public class ControladoraControlId : IModulo
    {
        /// <summary>
        /// Get-only and fixed, so callers cannot retag this module as another type.
        /// </summary>
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.CONTROLADORA_CONTROLID; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        /// <summary>
        /// Nullable, so a missing server port is held as null rather than 0.
        /// </summary>
        public int? ServidorPorta { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool SSL { get; set; }
        public Enumeration.ControlIdModelo Modelo { get; set; }

        public ControladoraControlId(string ip, string porta, bool validacaoOnline, int moduloId, string servidorIp, int? servidorPorta, string login, string password, Enumeration.ControlIdModelo modelo)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ValidacaoOnline = validacaoOnline;
            this.ModuloId = moduloId;
            this.ServidorIp = servidorIp;
            this.ServidorPorta = servidorPorta;
            this.Login = login;
            this.Password = password;
            this.Modelo = modelo;
        }
    }
}
