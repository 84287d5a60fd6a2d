
/*
 * Settings of a module whose Tipo is fixed to HIKVISION_FACIAL, adding a model id and name to the
 * usual address, credential and server fields. The full constructor fills everything except Status
 * and ModeloNome. The empty constructor and the Empty property leave every field at its default.
 */
namespace MiveMex.Model.Modulo.Hikvision
{
    public class HikvisionFacial : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.HIKVISION_FACIAL; }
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
        public int ModeloId { get; set; }
        public string ModeloNome { get; set; }
        
        public HikvisionFacial(string ip, string porta, bool validacaoOnline, int moduloId, string login, string password, string servidorIp, int? servidorPorta, int modeloId)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ValidacaoOnline = validacaoOnline;
            this.ModuloId = moduloId;
            this.Login = login;
            this.Password = password;
            this.ServidorIp = servidorIp;
            this.ServidorPorta = servidorPorta;
            this.ModeloId = modeloId;
        }

        public HikvisionFacial() { }

        /// <summary>
        /// Builds a fresh instance on each read, so two reads never return the same object and
        /// changes to one do not show in the other.
        /// </summary>
        public static HikvisionFacial Empty
        {
            get { return new HikvisionFacial(); }
        }
    }
}
