using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using System.Diagnostics;

namespace Integrador.Model.Modulo.CameraIP
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// IP camera whose stream is relayed by an ffmpeg process. Process is that process (null until
    /// the stream starts), ProcessRerordPath the folder its recording goes to and Fps the frame
    /// rate taken from the module's indice.
    /// </summary>
    public class CameraIP : IModulo
    {
        public ModuloTipo Tipo => ModuloTipo.CAMERA_IP;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public int Fps { get; set; }
        public Process Process { get; set; }
        public string ProcessRerordPath { get; set; }

        public CameraIP(string ip, string porta, int moduloId, string servidorIp, int fps)
        {
            Ip = ip;
            Porta = porta;
            ModuloId = moduloId;
            ServidorIp = servidorIp;
            Fps = fps;
        }
    }
}
