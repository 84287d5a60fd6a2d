using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// Partes comuns dos controladores de terminais e câmeras em rede (Hikvision e Intelbras facial,
    /// câmera Motorola, câmera IP): a verificação periódica do status, o pedido HTTP com login digest
    /// e o envio ao web service das leituras do equipamento.
    /// </summary>
    public static class ModuloConexao
    {
        /// <summary>
        /// Cancela a verificação anterior e roda verificar a cada intervalo (ms) até o cancelamento: o módulo
        /// fica CONECTADO quando verificar responde (e então roda conectado), DESCONECTADO quando um deles falha.
        /// </summary>
        public static CancellationTokenSource Monitorar(CancellationTokenSource anterior, IModulo modulo, int intervalo, Action verificar, Action conectado = null)
        {
            anterior?.Cancel();
            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        verificar();
                        LogManager.AddLogModuloStatus(modulo, ModuloStatus.CONECTADO, null);
                        conectado?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        LogManager.AddLogModuloStatus(modulo, ModuloStatus.DESCONECTADO, ex);
                    }
                    await Task.Delay(intervalo, token).ContinueWith(t => { });
                }
            });
            return tokenSource;
        }

        /// <summary>Pedido HTTP ao módulo (Ip:Porta) com login digest; devolve o corpo da resposta.</summary>
        public static string Enviar(IModulo modulo, string login, string senha, string metodo, string caminho, string corpo, string contentType)
        {
            var uri = "http://" + modulo.Ip + ":" + modulo.Porta + caminho;
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = metodo;
            request.Timeout = 10000;
            request.Credentials = new CredentialCache { { new Uri(uri), "Digest", new NetworkCredential(login, senha) } };
            if (corpo != null)
            {
                var bytes = Encoding.UTF8.GetBytes(corpo);
                request.ContentType = contentType;
                request.ContentLength = bytes.Length;
                using (var s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public static Request NovaRequest(string ip)
        {
            return new Request
            {
                token = GlobalVariables.Token,
                data = DateTime.Now.ToString("s"),
                versao = GlobalVariables.VERSAO,
                usuario = GlobalVariables.PessoaLogada?.pessoa,
                ip = ip
            };
        }

        /// <summary>Envia ao web service cada registro lido do equipamento (JSON) como uma leitura.</summary>
        public static void EnviarLeituras(string ip, IEnumerable<string> registros)
        {
            var request = NovaRequest(ip);
            foreach (var dados in registros)
            {
                SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request,
                    new DispositivoLeitura { token = SincronizacaoDados.getToken(), ip = ip, dados = dados });
            }
        }
    }
}
