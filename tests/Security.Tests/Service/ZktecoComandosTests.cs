/*
 * Fills the shared static command list with four operations for two terminals, marks one as sent,
 * and checks what the list returns for one serial, removing the four afterwards.
 */
using System.Linq;
using IntegradorVDSControlIdService;
using Xunit;

namespace Security.Tests.Service
{
    /// <summary>
    /// ZKTeco push protocol: the commands a terminal gets on getrequest are its own, still unsent,
    /// newest first, each under an id of its own.
    /// </summary>
    public class ZktecoComandosTests
    {
        [Fact]
        public void GetrequestListaSoOsComandosNaoEnviadosDoTerminalMaisNovosPrimeiro()
        {
            var a = new ZkTecoRegistro("SN-A", "1", "127.0.0.1", null);
            var b = new ZkTecoRegistro("SN-B", "2", "127.0.0.1", null);
            // Dated a minute back so it sorts after nova.
            var antiga = new OperacaoZkteco(ComandoZkteco.ACIONAR_SAIDA, a) { dt_insert = System.DateTime.Now.AddMinutes(-1) };
            var enviada = new OperacaoZkteco(ComandoZkteco.NUMERO_REGISTROS, a);
            var nova = new OperacaoZkteco(ComandoZkteco.LER_CARTOES, a);
            var outra = new OperacaoZkteco(ComandoZkteco.ACIONAR_SAIDA, b);
            OperacoesZkteco.ListUltimoComando.AddRange(new[] { antiga, enviada, nova, outra });
            try
            {
                // From here, enviada must drop out of the SN-A result.
                OperacoesZkteco.SetCommandEnviado(enviada.id_comando);

                var lista = OperacoesZkteco.GetListComandoFromSN("SN-A");

                Assert.Equal(new[] { nova, antiga }, lista);
                // Four distinct ids among the non-null entries show that each operation got its
                // own.
                Assert.Equal(4, OperacoesZkteco.ListUltimoComando.Where(x => x != null).Select(x => x.id_comando).Distinct().Count());
            }
            finally
            {
                // Removal by reference in finally keeps the static list clean for other tests even
                // when an assert fails.
                OperacoesZkteco.ListUltimoComando.RemoveAll(x => x == antiga || x == enviada || x == nova || x == outra);
            }
        }
    }
}
