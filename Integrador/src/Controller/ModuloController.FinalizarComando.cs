/*
 * Marks a finished module command as completed and sends it to the sync service without blocking
 * the caller. The result text is built on the calling thread, then a pool task opens its own
 * database context, fills in the command's status, result and end time, and posts it with the
 * first condominium's configuration. Any exception in that task is logged, not rethrown.
 */
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMex.WSAcesso;
using MiveMexLibrary.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Request = Integrador.Sincronismo.Models.Request;
using ExecuteCommandEventArgs = Integrador.Model.ExecuteCommandEventArgs;

namespace Integrador.Controller
{
    public static partial class ModuloController
    {
        private static void finalizarComando(ExecuteCommandEventArgs e) {
            // Appends the JSON of e.obj with no separator, so a result "OK" plus an object becomes
            // "OK" followed directly by its JSON; a null obj leaves the result alone.
            string result = e.result + ((e.obj != null) ? Newtonsoft.Json.JsonConvert.SerializeObject(e.obj) : "");
            // The task is not awaited, so the caller returns before the post finishes.
            Task.Run(() => {
                using(IntegradorDbContext dbContext = new IntegradorDbContext()) {
                    try {
                        var comando = e.comando;
                        var ws = new WSAcessoV3();
                        comando.status = 2;
                        comando.resultado = result;
                        comando.dt_fim = DateTime.Now;
                        var token = SincronizacaoDados.getToken();
                        // Only the first Condominio row is used; with no row, reading its fields
                        // throws and lands in the catch below.
                        var condominio = dbContext.Condominio.FirstOrDefault();
                        var request = new Request {
                            token = GlobalVariables.Token,
                            versao = GlobalVariables.VERSAO,
                            data = DateTime.Now.ToString("s"),
                            usuario = GlobalVariables.PessoaLogada?.pessoa,
                            configuracao = new List<ConfigCondominio>{
                            new ConfigCondominio{
                                condominio = condominio.condominio,
                                controle_vagas = condominio.controle_vagas_ativo,
                                principal = true
                            }
                        }
                        };
                        // Passes the token from getToken, while the request body carries
                        // GlobalVariables.Token.
                        SincronizacaoDados.postComandoModulo(token, request, comando);
                    } catch (Exception ex) {
                        LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
            });
        }
    }
}
