using MiveMex.Support;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests.Core
{
    public class SupportTests
    {
        // The unit and block combos list "Apto 2" before "Apto 10", as people read the numbers.
        [Fact]
        public void CombosOrdenamNumerosPeloValor()
        {
            var nomes = new[] { "Apto 10", "apto 2", "Apto 1", null, "Bloco B" };
            var ordenados = nomes.OrderBy(x => x, new NaturalComparer()).ToArray();
            Assert.Equal(new[] { null, "Apto 1", "apto 2", "Apto 10", "Bloco B" }, ordenados);
        }

        // A device command waits for the reply that another thread signals, and the next
        // command waits again (the handle is reset); with no reply, Wait gives up after the
        // timeout.
        [Fact]
        public void ComandoEsperaRespostaDoEquipamento()
        {
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);
            var waitManager = new WaitManager(ref handle, 5000);

            new Thread(() => { Thread.Sleep(50); waitManager.Set(); }).Start();
            Assert.True(waitManager.Wait());

            var semResposta = new WaitManager(ref handle, 50);
            Assert.False(semResposta.Wait());
        }
    

        // Device frames are cut by first and last index, both included: the reader's 14-byte
        // event records start at 10 + i * 14 and end at 23 + i * 14.
        [Fact]
        public void FrameCortadoPorIndicesInclusivos()
        {
            byte[] frame = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            Assert.Equal(Enumerable.Range(24, 14).Select(i => (byte)i), MiveMex.Util.GetSubArray(frame, 24, 37));
        }

        // Settings files (config.json, server_com_devices.json) are read back as written; a
        // missing file gives no settings, which the start-up handles.
        [Fact]
        public void ArquivoDeConfiguracaoGravadoELido()
        {
            string pasta = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString());
            string arquivo = System.IO.Path.Combine(pasta, "server_com_devices.json");
            try
            {
                Assert.Null(MiveMex.Util.ReadFromJsonFile<System.Collections.Generic.List<MiveMex.Support.Config.COMDevice>>(arquivo));

                var dispositivos = new System.Collections.Generic.List<MiveMex.Support.Config.COMDevice>
                {
                    new MiveMex.Support.Config.COMDevice { Type = MiveMex.Support.Config.COMDevice.COMType.GPS, Port = "COM3", BaudRate = 9600 }
                };
                MiveMex.Util.WriteToJsonFile(arquivo, dispositivos);

                var lidos = MiveMex.Util.ReadFromJsonFile<System.Collections.Generic.List<MiveMex.Support.Config.COMDevice>>(arquivo);
                Assert.Equal(MiveMex.Support.Config.COMDevice.COMType.GPS, Assert.Single(lidos).Type);
                Assert.Equal("COM3", lidos[0].Port);
            }
            finally
            {
                if (System.IO.Directory.Exists(pasta))
                    System.IO.Directory.Delete(pasta, true);
            }
        }
    }
}
