using Integrador.Connectivity;
using MiveMex.NamedPipeModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests.Services
{
    public class PipeFramingTests
    {
        // The service (003) and the integrator (004) talk over the pipe through StreamString: the
        // server writes the handshake key, the client answers with one JSON message. A batch of
        // events ("Lote") with accented text and more than 255 bytes crosses a real pipe whole.
        [Fact]
        public void ChaveEMensagemLoteAtravessamOPipe()
        {
            const string chave = "5fa34252-8e8f-4c31-80ec-a9c1adba39d4";
            var lote = new Mensagem
            {
                tipo = "Lote",
                parametro = new List<Mensagem>
                {
                    new Mensagem { tipo = "EventoPreCadastro", parametro = new EventoPreCadastro { ReceptorSaidaId = 7, VisitanteIdLocal = 42 } },
                    new Mensagem { tipo = "TratarCorrespondecia", parametro = new TratarCorrespondecia { SaidaId = 3, UserID = 5000123 } },
                    new Mensagem { tipo = "AtualizarEventos", parametro = "Atenção: visitante João na recepção " + new string('x', 300) },
                }
            };
            string enviado = JsonConvert.SerializeObject(lote);

            using (var servidor = new AnonymousPipeServerStream(PipeDirection.Out))
            using (var cliente = new AnonymousPipeClientStream(PipeDirection.In, servidor.ClientSafePipeHandle))
            {
                var escrita = Task.Run(() =>
                {
                    var ss = new StreamString(servidor);
                    ss.WriteString(chave);
                    ss.WriteString(enviado);
                });

                var leitor = new StreamString(cliente);
                Assert.Equal(chave, leitor.ReadString());
                string recebido = leitor.ReadString();
                escrita.Wait();

                Assert.Equal(enviado, recebido);
                var mensagens = JsonConvert.DeserializeObject<List<Mensagem>>(JsonConvert.DeserializeObject<Mensagem>(recebido).parametro.ToString());
                Assert.Equal(new[] { "EventoPreCadastro", "TratarCorrespondecia", "AtualizarEventos" }, mensagens.ConvertAll(x => x.tipo));
                var preCadastro = JsonConvert.DeserializeObject<EventoPreCadastro>(mensagens[0].parametro.ToString());
                Assert.Equal(42, preCadastro.VisitanteIdLocal);
            }
        }

        // A peer that closes before the length prefix is complete yields an empty message, and one
        // that closes mid-message yields what arrived, instead of blocking the reader.
        [Fact]
        public void ConexaoInterrompidaNaoTravaALeitura()
        {
            Assert.Equal("", new StreamString(new MemoryStream(new byte[] { 0, 0 })).ReadString());

            var completo = new MemoryStream();
            new StreamString(completo).WriteString("AcionarSaida");
            var truncado = new MemoryStream(completo.ToArray(), 0, 4 + 6);
            Assert.Equal("Aci", new StreamString(truncado).ReadString());
        }
    }
}
