/*
 * Takes exclusive write access on a SharedLock and returns a handle that releases it when
 * disposed.
 */
using System;

namespace Fenlaza.IDKit.Locking
{
    class WriteLock : ILockable
    {
        private readonly SharedLock _lock = null;
        public WriteLock(SharedLock lockObject)
        {
            _lock = lockObject;
        }

        public IDisposable AcquireLock()
        {
            // Blocks until every reader and any other writer has released.
            _lock.AcquireWrite();
            return new DisposableLock(this);
        }

        public void ReleaseLock()
        {
            _lock.ReleaseWrite();
        }
    }
}
