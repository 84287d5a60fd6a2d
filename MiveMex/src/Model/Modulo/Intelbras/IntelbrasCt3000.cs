/*
 * Settings of a module whose Tipo is fixed to INTELBRAS_CT3000, with credentials, a server address
 * and model fields.
 */
namespace MiveMex.Model.Modulo.Intelbras
{
    public class IntelbrasCt3000 : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.INTELBRAS_CT3000; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string ServidorIp { get; set; }
        /// <summary>
        /// Null means no server port was given.
        /// </summary>
        public int? ServidorPorta { get; set; }
        /// <summary>
        /// Not set by the constructor, so ModeloId reads 0 and ModeloNome reads null until a caller
        /// assigns them.
        /// </summary>
        public int ModeloId { get; set; }
        public string ModeloNome { get; set; }

        /// <summary>
        /// Note the parameter order: validacaoOnline comes third, before moduloId, unlike some
        /// sibling module constructors.
        /// </summary>
        public IntelbrasCt3000(string ip, string porta, bool validacaoOnline, int moduloId, string login, string password, string servidorIp, int? servidorPorta)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ValidacaoOnline = validacaoOnline;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Password = password;
            this.ServidorIp = servidorIp;
            this.ServidorPorta = servidorPorta;
        }
    }
}
