using System;
using System.Runtime.ExceptionServices;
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
    }
}
