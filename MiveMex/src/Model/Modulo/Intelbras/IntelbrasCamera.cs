
/*
 * Settings of a module whose Tipo is fixed to INTELBRAS_CAMERA, holding an address, credentials
 * and optional server fields.
 */
namespace MiveMex.Model.Modulo.Intelbras
{
    public class IntelbrasCamera : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.INTELBRAS_CAMERA; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Sets only the address, id and credentials, so ValidacaoOnline stays false and ServidorIp
        /// and ServidorPorta stay null until a caller assigns them.
        /// </summary>
        public IntelbrasCamera(string ip, string porta, int moduloId, string login, string password)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Password = password;
        }
    }
}
