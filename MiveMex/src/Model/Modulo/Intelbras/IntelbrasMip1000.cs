/*
 * Settings of a module whose Tipo is fixed to INTELBRAS_MIP1000, holding an address and
 * credentials.
 */
namespace MiveMex.Model.Modulo.Intelbras
{
    public class IntelbrasMip1000 : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.INTELBRAS_MIP1000; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string Login { get; set; }
        /// <summary>
        /// The second credential is stored in Senha here, not in a Password property as on several
        /// sibling modules.
        /// </summary>
        public string Senha { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Leaves ValidacaoOnline false and both server fields null.
        /// </summary>
        public IntelbrasMip1000(string ip, string porta, int moduloId, string login, string senha)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Senha = senha;
        }
    }
}
