/*
 * Releases a held lock when disposed, so a using block can pair acquire with release.
 */
using System;

namespace Fenlaza.IDKit.Locking
{
    class DisposableLock : IDisposable
    {
        private bool _disposed = false;
        private ILockable _lockable = null;

        public DisposableLock(ILockable lockable)
        {
            _lockable = lockable;
        }

        public void Dispose()
        {
            // Repeated Dispose calls release only once, which keeps the reader or writer counts
            // balanced.
            if (_disposed)
                return;
            _lockable.ReleaseLock();

            _disposed = true;
        }
    }
}
