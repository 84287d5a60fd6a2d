using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using System.Linq;

namespace Integrador.Controller.Nice
{
    public partial class GuaritaController
    {
        /// <summary>
        /// A QR code read by a reader of the gatehouse. The frame numbers the receptor and the output from zero,
        /// the database from one; the code is validated online as a QR code credential on that output. A code
        /// that no credential holds as read is a printed one, encrypted as the condominium's setting says.
        /// </summary>
        private void ValidarQRCode(string receptor, string saida, string codigo)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                if (!dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Any(x => x.serial == codigo && x.tipo_id == (int)TipoDispositivo.QR_CODE))
                    codigo = Security.DecryptQRCode(codigo) ?? codigo;
            }
            ValidarAcionamentoDispositivo(TipoDispositivo.QR_CODE, codigo, int.Parse(saida) + 1, int.Parse(receptor) + 1, "QR");
        }
    }
}
