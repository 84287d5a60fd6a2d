using MiveMex.Enumeration;
using MiveMex.Model.Modulo;

namespace Integrador.Model
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Network relay driven over its local HTTP API. deviceid is sent in every request and is
    /// replaced by the id the device answers with.
    /// </summary>
    public class Sonoff : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.SONOFF;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public string deviceid { get; set; }
    }

    /// <summary>
    /// Relay board reached over HTTP; deviceid comes from the module login.
    /// </summary>
    public class Arduino : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.ARDUINO;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public string deviceid { get; set; }
    }

    /// <summary>
    /// I/O module reached over TCP; deviceid comes from the module login.
    /// </summary>
    public class Mio400 : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.MIO400;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public string deviceid { get; set; }
    }

    /// <summary>
    /// Plate reading camera. It has no controller: its events reach the service, which finds the
    /// module by its ip.
    /// </summary>
    public class Alphadigi : IModulo
    {
        public ModuloTipo Tipo { get; set; }
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        public Alphadigi() { }

        public Alphadigi(ModuloTipo tipo, string ip, string porta, ModuloStatus status, bool validacaoOnline, int moduloId)
        {
            Tipo = tipo;
            Ip = ip;
            Porta = porta;
            Status = status;
            ValidacaoOnline = validacaoOnline;
            ModuloId = moduloId;
        }
    }

    /// <summary>
    /// Terminal that reports to the service over its push protocol. It has no controller here.
    /// </summary>
    public class Zkteco : IModulo
    {
        public ModuloTipo Tipo { get; set; }
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        public Zkteco() { }

        public Zkteco(ModuloTipo tipo, string ip, string porta, int moduloId)
        {
            Tipo = tipo;
            Ip = ip;
            Porta = porta;
            ModuloId = moduloId;
        }
    }

    /// <summary>
    /// Access controller with an HTTP API; TokenApi is sent as the bearer token when set.
    /// </summary>
    public class BravasControladora : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.BRAVAS;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public string TokenApi { get; set; }

        public BravasControladora(string ip, string porta, string tokenApi, int moduloId, string servidorIp, int? servidorPorta)
        {
            Ip = ip;
            Porta = porta;
            TokenApi = tokenApi;
            ModuloId = moduloId;
            ServidorIp = servidorIp;
            ServidorPorta = servidorPorta;
        }
    }

    /// <summary>
    /// Facial terminal driven over its HTTP API; it sends its events to ServidorIp:ServidorPorta.
    /// </summary>
    public class XpeIntelbras : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.INTELBRAS_XPE;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        public XpeIntelbras(string ip, string porta, ModuloStatus status, bool validacaoOnline, int moduloId, string servidorIp, int? servidorPorta)
        {
            Ip = ip;
            Porta = porta;
            Status = status;
            ValidacaoOnline = validacaoOnline;
            ModuloId = moduloId;
            ServidorIp = servidorIp;
            ServidorPorta = servidorPorta;
        }
    }

    /// <summary>
    /// Cloud plate reading camera: Indice is the camera id and Digest the access key of its API
    /// (stored in the module's url_rtsp).
    /// </summary>
    public class Monuv : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.MONUV;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public int Indice { get; set; }
        public string Digest { get; set; }

        public Monuv(string ip, string porta, ModuloStatus status, int moduloId, int indice, string digest)
        {
            Ip = ip;
            Porta = porta;
            Status = status;
            ModuloId = moduloId;
            Indice = indice;
            Digest = digest;
        }
    }
}
