using MiveMex.Enumeration;

namespace Integrador.Controller.Nice
{
    public partial class GuaritaController
    {
        /// <summary>
        /// A QR code read by a reader of the gatehouse. The frame numbers the receptor and the output from zero,
        /// the database from one; the code is validated online as a QR code credential on that output.
        /// </summary>
        private void ValidarQRCode(string receptor, string saida, string codigo)
        {
            ValidarAcionamentoDispositivo(TipoDispositivo.QR_CODE, codigo, int.Parse(saida) + 1, int.Parse(receptor) + 1, "QR");
        }
    }
}
