using System;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace Security.Tests.Service
{
    /// <summary>
    /// Sob o Mono, depois de um serviço WCF hospedado no processo gravar no banco, a thread do teste fica
    /// com um TransactionScope já completo como o atual, e o próximo acesso ao banco nessa thread (do
    /// xunit, que a reusa em outros testes) falha: esses testes rodam numa thread só sua.
    /// </summary>
    internal static class HostNoMono
    {
        public static void Rodar(Action corpo)
        {
            Exception falha = null;
            var thread = new Thread(() =>
            {
                try { corpo(); }
                catch (Exception ex) { falha = ex; }
            });
            thread.Start();
            thread.Join();
            if (falha != null) ExceptionDispatchInfo.Capture(falha).Throw();
        }

        /// <summary>
        /// O serviço hospedado como o programa de serviço o hospeda (endpoint webHttp), em "caminho" numa porta livre
        /// desta máquina, e os pedidos do teste a ele, numa thread só sua.
        /// </summary>
        public static void Servico(Type servico, Type contrato, string caminho, Action<HttpClient, Uri> pedidos, WebHttpBinding binding = null, Action<ServiceHost> configurar = null)
        {
            Rodar(() =>
            {
                var endereco = new Uri($"http://127.0.0.1:{Devices.StandInHttp.PortaLivre()}/{caminho}");
                using (var host = new ServiceHost(servico, endereco))
                using (var cliente = new HttpClient())
                {
                    host.AddServiceEndpoint(contrato, binding ?? new WebHttpBinding(), "").Behaviors.Add(new WebHttpBehavior());
                    configurar?.Invoke(host);
                    host.Open();
                    pedidos(cliente, endereco);
                }
            });
        }
    }
}
