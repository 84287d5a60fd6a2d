/*
 * Settings of a module whose Tipo is fixed to INTELBRAS_FACIAL, carrying an address, credentials,
 * server fields and a model value from ModuloModeloIntelbras. Its only constructor sets everything
 * except Status.
 */
using System.Collections.Generic;

namespace MiveMex.Model.Modulo.Intelbras
{
    public class IntelbrasFacial : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.INTELBRAS_FACIAL; }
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
        /// This name is lower-case, unlike the other properties, so code reading it must use model
        /// exactly.
        /// </summary>
        public Enumeration.ModuloModeloIntelbras model { get; set; }

        public IntelbrasFacial(string ip, string porta, int moduloId, string login, string password, bool? validacaoOnline, string servidorIp, int? servidorPorta, Enumeration.ModuloModeloIntelbras model)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Password = password;
            // A null validacaoOnline becomes false, so a missing flag is stored as false rather
            // than throwing.
            this.ValidacaoOnline = validacaoOnline.GetValueOrDefault();
            this.ServidorIp = servidorIp;
            this.ServidorPorta = servidorPorta;
            this.model = model;
        }
    }
}
