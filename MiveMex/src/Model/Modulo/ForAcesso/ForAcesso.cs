
/*
 * Settings of a module whose Tipo is fixed to FOR_ACESSO, with login credentials and a server
 * address.
 */
namespace MiveMex.Model.Modulo.ForAcesso
{
    public class ForAcesso : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.FOR_ACESSO; }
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
        /// Sets only the address, id and credentials, so ValidacaoOnline stays false and both
        /// server fields stay null.
        /// </summary>
        public ForAcesso(string ip, string porta, int moduloId, string login, string password)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Password = password;
        }

        /// <summary>
        /// Lets the object be created empty and filled property by property.
        /// </summary>
        public ForAcesso() { }
    }
}
