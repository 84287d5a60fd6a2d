using Integrador.Controller;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests.Controllers
{
    public class ProcessorControllerTests
    {
        // A queued operation that fails does not stop the ones after it, and its error reaches the
        // caller instead of the list completing as if every operation had succeeded.
        [Fact]
        public async Task OperacaoQueFalhaChegaAoChamadorESeguintesRodam()
        {
            var executadas = new List<int>();
            var operacoes = new List<Func<Task>>
            {
                () => { executadas.Add(1); return Task.CompletedTask; },
                async () => { await Task.Yield(); throw new InvalidOperationException("falha no banco"); },
                () => { executadas.Add(3); return Task.CompletedTask; },
            };

            var erro = await Assert.ThrowsAsync<InvalidOperationException>(() => new ProcessorController().ExecutarListAsync(operacoes));

            Assert.Equal("falha no banco", erro.Message);
            Assert.Equal(new[] { 1, 3 }, executadas);
        }
    }
}
