/*
 * Settings of a module whose Tipo is fixed to INTELBRAS_BIOMETRIA, with no credentials and a model
 * taken from IntelbrasBiometriaModelo.
 */
namespace MiveMex.Model.Modulo.Intelbras
{
    public class IntelbrasBiometria : IModulo
    {
        public Enumeration.ModuloTipo Tipo
        {
            get { return Enumeration.ModuloTipo.INTELBRAS_BIOMETRIA; }
        }

        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public Enumeration.IntelbrasBiometriaModelo Modelo { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Sets only the address, id and model, so ValidacaoOnline stays false and ServidorIp and
        /// ServidorPorta stay null until assigned.
        /// </summary>
        public IntelbrasBiometria(string ip, string porta, int moduloId, Enumeration.IntelbrasBiometriaModelo modelo)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.Modelo = modelo;
        }
    }
}
