
/*
 * Settings of a module whose Tipo is fixed to MOTOROLA_CAMERA, with an address, credentials and a
 * second port, PortaEvento.
 */
namespace MiveMex.Model.Modulo.Motorola
{
    public class MotorolaCamera : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.MOTOROLA_CAMERA; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        /// <summary>
        /// Separate from Porta and not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string PortaEvento { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Sets only the address, id and credentials, so ValidacaoOnline stays false.
        /// </summary>
        public MotorolaCamera(string ip, string porta, int moduloId, string login, string password)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Password = password;
        }
    }
}
