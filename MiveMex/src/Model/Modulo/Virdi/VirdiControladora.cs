/*
 * Virdi controller module whose type is fixed to VIRDI_CONTROLADORA. It is built blank through
 * Empty, which creates a new instance on every read, or from the base constructor's arguments.
 */
namespace MiveMex.Model.Modulo.Virdi
{
    public class VirdiControladora : VirdiModulo
    {
        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.VIRDI_CONTROLADORA;

        private VirdiControladora() : base() { }
        public static VirdiControladora Empty => new VirdiControladora();

        public VirdiControladora(string ip, string porta, int moduloId, int terminalId, bool validacaoOnline, int tipoModulo) : base(ip, porta, moduloId, terminalId, validacaoOnline, tipoModulo)
        {

        }
    }
}
