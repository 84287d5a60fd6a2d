using System.Threading;

namespace MiveMex.Support
{
    /// <summary>
    /// Lets a device command wait for its asynchronous reply. The caller creates the handle
    /// (non-signaled, manual reset) and hands it in with the command timeout; the reply handler
    /// calls Set, and Wait returns once the reply came or the timeout ran out, then resets the
    /// handle so the next command waits again.
    /// </summary>
    public class WaitManager
    {
        private readonly EventWaitHandle eventWaitHandle;
        private readonly int timeout;

        public WaitManager(ref EventWaitHandle eventWaitHandle, int timeout)
        {
            this.eventWaitHandle = eventWaitHandle;
            this.timeout = timeout;
        }

        /// <summary>
        /// True when the reply was signaled, false when the timeout ran out.
        /// </summary>
        public bool Wait()
        {
            bool sinalizado = eventWaitHandle.WaitOne(timeout);
            eventWaitHandle.Reset();
            return sinalizado;
        }

        public void Set()
        {
            eventWaitHandle.Set();
        }
    }
}
