using MiveMex.Enumeration;
using MiveMex.Model.Modulo;

namespace Integrador.Model
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Elgin L42 PRO label printer of a printer module. Conexao and Param are what its DLL and its socket take:
    /// for TCP/IP the module's ip and port, for a serial port its name and 9600 baud, for USB the "USB" name.
    /// The label measures are in millimetres (the printer prints 8 dots a millimetre).
    /// </summary>
    public class ElginL42Pro : IModulo
    {
        /// <summary>
        /// Connection type as the DLL numbers it.
        /// </summary>
        public enum TipoConexaoL42
        {
            USB = 1,
            RS232 = 2,
            TCP_IP = 3
        }

        public ModuloTipo Tipo => ModuloTipo.IMPRESSORA;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public TipoConexaoL42 TipoConexao { get; set; }
        public string Conexao { get; set; }
        public int Param { get; set; }
        public int LarguraEtiqueta { get; set; } = 100;
        public int AlturaEtiqueta { get; set; } = 50;
        public int OffsetColuna { get; set; }
        public int OffsetLinha { get; set; }

        public ElginL42Pro(ImpressoraIp impressoraIp, TipoConexaoL42 tipoConexao)
        {
            Ip = impressoraIp.Ip;
            Porta = impressoraIp.Porta;
            Status = impressoraIp.Status;
            ModuloId = impressoraIp.ModuloId;
            ServidorIp = impressoraIp.ServidorIp;
            ServidorPorta = impressoraIp.ServidorPorta;
            TipoConexao = tipoConexao;
            int porta;
            int.TryParse(impressoraIp.Porta, out porta);
            switch (tipoConexao)
            {
                case TipoConexaoL42.TCP_IP:
                    Conexao = impressoraIp.Ip.Trim();
                    Param = porta;
                    break;
                case TipoConexaoL42.RS232:
                    Conexao = impressoraIp.Ip.Trim().ToUpper();
                    Param = 9600;
                    break;
                default:
                    Conexao = "USB";
                    Param = 0;
                    break;
            }
        }

        public override string ToString()
        {
            return TipoConexao + " " + Conexao + ":" + Param;
        }
    }

    /// <summary>
    /// Dymo label printer of a printer module on this machine. NomeImpressora is the name the Dymo software
    /// lists it under, found when the controller connects.
    /// </summary>
    public class Dymo : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.IMPRESSORA;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public string NomeImpressora { get; set; }

        public Dymo(ImpressoraIp impressoraIp)
        {
            Ip = impressoraIp.Ip;
            Porta = impressoraIp.Porta;
            Status = impressoraIp.Status;
            ModuloId = impressoraIp.ModuloId;
            ServidorIp = impressoraIp.ServidorIp;
            ServidorPorta = impressoraIp.ServidorPorta;
        }
    }
}
