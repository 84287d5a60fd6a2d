using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using IntegradorVDSControlIdService;
using Xunit;

namespace Security.Tests.Service
{
    /// <summary>
    /// Alphadigi heartbeat as the service's JSON binding reads it: a camera confirms a plate batch
    /// under "reponse" or "response", and only an "ok" (any case, spaces around) counts as written.
    /// </summary>
    public class AlphadigiHeartbeatTests
    {
        private static ReceiveHeartbeat Ler(string json)
        {
            using (var corpo = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (ReceiveHeartbeat)new DataContractJsonSerializer(typeof(ReceiveHeartbeat)).ReadObject(corpo);
            }
        }

        [Fact]
        public void HeartbeatConfirmsABatchUnderEitherSpellingOnlyWhenOk()
        {
            var incluido = Ler("{\"heartbeat\":{},\"Response_AddWhiteList\":{\"reponse\":\" OK \",\"serialno\":\"x\"}}");
            var recusado = Ler("{\"Response_DelWhiteList\":{\"response\":\"fail\"}}");
            var excluido = Ler("{\"Response_DeleteWhiteList\":{\"response\":\"ok\"}}");

            Assert.NotNull(incluido.heartbeat);
            Assert.True(incluido.Response_AddWhiteList.Sucesso);
            Assert.False(recusado.Response_DelWhiteList.Sucesso);
            Assert.True(excluido.Response_DeleteWhiteList.Sucesso);
            Assert.Null(excluido.Response_AddWhiteList);
        }
    }
}
