/*
 * DoNotAwait takes a Task and discards it without waiting on it or observing its result.
 */
using System.Threading.Tasks;

namespace Integrador.Utility.Extension
{
    public static class TaskExtensions
    {
        public static void DoNotAwait(this Task task) { }
    }
}
