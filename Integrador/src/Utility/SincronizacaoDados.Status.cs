/*
 * Sends a status-sync log entry to the remote access service on a background task, with the
 * current token and logged-in user, and records any failure in the local log instead of throwing.
 */
using MiveMex.Enumeration;
using MiveMex.Support;
using MiveMex.WSAcesso;
using MiveMex.Model.Modulo;
using System;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {
        public static void SinconizaStatus()
        {
            // The caller returns at once and never learns whether the send succeeded.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    MiveMex.WSAcesso.WSAcessoV3 ws = new MiveMex.WSAcesso.WSAcessoV3();
                    // The user field is null when nobody is logged in.
                    RetornoRequisicao res = ws.enviaLogV1(new Requisicao()
                    {
                        token = GlobalVariables.Token,
                        usuario = (GlobalVariables.PessoaLogada != null) ? GlobalVariables.PessoaLogada.pessoa : (int?)null
                    }, new MiveMex.WSAcesso.LogIntegracao() { 
                        objetoTipo = "sinc-status",
                        mensagem = "1"
                    });
                }
                catch (Exception ex)
                {
                    // Service creation errors land here too.
                    LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
                }
            });
        }
    }
}
