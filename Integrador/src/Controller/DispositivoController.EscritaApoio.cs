/*
 * Support routines for the device controller: one flags a device-module link as failed when no
 * user-equipment relationship exists, one computes an EAN-13 check digit, one maps Hikvision
 * facial error codes to general codes, and one posts a device-module record to the web sync
 * service on a background task.
 */
using System;
using System.Linq;
using System.Windows;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        private static void MarcarErroMoradorModuloInexistente(IntegradorDbContext dbContext, DispositivoEscrita dispositivoEscrita)
        {
            var repo = new DispositivoModuloRepository(dbContext);
            // The link is identified by device local id, module id and last operation, and is
            // stored with the error message and marcarErro set to true.
            repo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao,
                false, 100,
                erroMensagem: "Não há relacionamento entre usuário e equipamento", marcarErro: true);
            LogManager.Add(null, LogTipo.Falha, "Não foi possível cadastrar o dispositivo, não há relacionamento entre usuário e equipamento");
        }

        public static string CalculateEan13Checksum(string code)
        {
            int sum = 0, codeValue;

            while (code.Length < 12) { code = "0" + code; };

            // Weighting counts positions from the left, so even positions are multiplied by 3. For
            // example, "400638133393" gives odd positions 20 plus even 23×3=69, so the sum is 89
            // and the check digit is 1. A non-digit character makes Convert.ToInt32 throw
            // FormatException.
            for (int i = code.Length; i >= 1; i--)
            {
                codeValue = Convert.ToInt32(code.Substring(i - 1, 1));
                if (i % 2 == 0)
                {
                    sum = sum + codeValue * 3;
                }
                else
                {
                    sum = sum + codeValue;
                }
            }

            // The outer % 10 turns a result of 10 into 0 when the sum is already a multiple of 10.
            int ean13_CheckSum = (10 - (sum % 10)) % 10;

            return $"{ean13_CheckSum}";
        }

        public static int? GetErroEscritaGeral(int? moduloTipo, int? erroCod)
        {
            if (moduloTipo == (int)Constants.MODULO_HIKVISION_FACIAL)
            {
                if (erroCod != null)
                {
                    // Only these five codes are translated; any other code, or any code from a
                    // different module type, is returned unchanged.
                    switch (erroCod)
                    {
                        case 0x400010C5:
                            return 2;
                        case 0x6000603B:
                            return 5;
                        case 0x60007004:
                            return 3;
                        case 0x60000045:
                            return 6;
                        case 0x60000037:
                            return 1;
                        default:
                            return erroCod;
                    }
                }
                else
                    return erroCod;
            }
            else
                return erroCod;
        }

        private static void SincronizarDispositivoModuloComWeb(DispositivoModulo dispositivoModulo, int moduloId)
        {
            // Runs without being awaited, so the caller continues at once and an exception stays
            // inside the task.
            Task.Factory.StartNew(() =>
            {
                // Uses its own context, separate from the caller's, and re-reads the row by its
                // key.
                using (var dbContext = new IntegradorDbContext())
                {
                    var dispMod = dbContext.DispositivoModulo.FirstOrDefault(x => x.dispositivo_modulo == dispositivoModulo.dispositivo_modulo);
                    var dataInicial = new DateTime(2010, 01, 01);
                    var parametro = dbContext.Parametro.FirstOrDefault(x => x.chave == "ultima_sincronizacao");
                    DateTime dataInicio;
                    if (parametro != null)
                    {
                        // The stored value must be in the sortable "s" format, or ParseExact
                        // throws. When the parameter is missing, the sync starts from 2010-01-01.
                        dataInicio = DateTime.ParseExact(parametro.valor, "s", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        dataInicio = dataInicial;
                    }
                    Sincronismo.Models.Request req = new Sincronismo.Models.Request()
                    {
                        token = GlobalVariables.Token,
                        data = dataInicio.ToString("s"),
                        versao = GlobalVariables.VERSAO,
                        usuario = GlobalVariables.PessoaLogada?.pessoa,
                        modulo = new Sincronismo.Models.IcaModulo
                        {
                            cond = GlobalVariables.ID_CONDOMINIO,
                            modulo = moduloId
                        }
                    };
                    Utility.SincronizacaoDados.postDispositivoModulo(Utility.SincronizacaoDados.getToken(), req, Utility.DBModelWebServiceParser.ParseDispositivoModulo(dispMod), null);
                }
            });
        }
    }
}
