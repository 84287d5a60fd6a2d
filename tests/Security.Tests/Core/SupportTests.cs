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

            Task.Run(() => { Thread.Sleep(50); waitManager.Set(); });
            Assert.True(waitManager.Wait());

            var semResposta = new WaitManager(ref handle, 50);
            Assert.False(semResposta.Wait());
        }
    }
}
