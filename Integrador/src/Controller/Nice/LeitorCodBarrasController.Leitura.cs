using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using System.Linq;

namespace Integrador.Controller.Nice
{
    public partial class LeitorCodBarrasController
    {
        /// <summary>
        /// A code read by the reader (or handed on by the listener): the active credential with that serial, or with
        /// the serial that a printed QR code carries encrypted, is
        /// checked online against the reader's output, and when authorized the output that this one triggers
        /// (receptor_saida_acionamento_id) is driven; an output that closes visits marks the holder outside.
        /// </summary>
        public void TratarMensagem(string mensagem)
        {
            var codigo = new string((mensagem ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
            if (codigo.Length == 0)
                return;

            LogManager.Add(leitorCodBarras, LogTipo.INFORMACAO, "Código de barras lido: " + codigo);
            using (var dbContext = new IntegradorDbContext())
            {
                // Um QR code impresso traz o serial cifrado conforme a configuração do condomínio
                var decifrado = Security.DecryptQRCode(codigo);
                var dispositivo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.ativo && (x.serial == codigo || (decifrado != null && x.serial == decifrado)));
                if (dispositivo == null)
                {
                    LogManager.Add(leitorCodBarras, LogTipo.NEGADO, "Código de barras não cadastrado: " + codigo);
                    return;
                }

                var receptorSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.ativo && x.receptor.ativo && x.receptor.modulo_id == leitorCodBarras.ModuloId);
                if (receptorSaida == null)
                {
                    LogManager.Add(leitorCodBarras, LogTipo.NEGADO, "Não há saída configurada para o leitor de código de barras");
                    return;
                }

                if (AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.LEITOR_COD_BARRAS, leitorCodBarras))
                    AcionamentoController.AcionarSaida(receptorSaida.receptor_saida_acionamento_id, leitorCodBarras, dispositivo.id_local, receptorSaida.baixa_visitante);
            }
        }
    }
}
