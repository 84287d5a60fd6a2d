using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller
{
    public class ProcessorController
    {
        /// <summary>
        /// With a limit of 1 the operations run one after another, in list order. Each one starts
        /// only after the previous one releases the semaphore.
        /// </summary>
        private readonly int MaxConcorrentTasks = 1;
        public async Task ExecutarListAsync(List<Func<Task>> listOperacao)
        {
            using (SemaphoreSlim semaphore = new SemaphoreSlim(MaxConcorrentTasks))
            {
                List<Task> tasks = new List<Task>();

                foreach (var action in listOperacao)
                {
                    // Aguarda liberar espaço no semáforo
                    await semaphore.WaitAsync();
                    ThreadPool.GetAvailableThreads(out int workerThreads, out int completionThreads);
                    Console.WriteLine($"Threads disponíveis: {workerThreads}");

                    // A failure does not stop the following operations; it faults its task and
                    // reaches the caller through Task.WhenAll below.
                    Task task = Task.Run(async () =>
                    {
                        try
                        {
                            await action();
                        }
                        finally
                        {
                            // Releasing in finally is necessary; without it, one failing operation
                            // would block the loop forever at WaitAsync.
                            semaphore.Release(); // Libera espaço para outra tarefa
                        }
                    });

                    tasks.Add(task);
                }

                // Aguarda todas terminarem
                await Task.WhenAll(tasks);
            }
        }
    }
}
