/*
 * Takes shared read access on a SharedLock and returns a handle that gives it up when disposed.
 */
using System;

namespace Fenlaza.IDKit.Locking
{
    class ReadLock : ILockable
    {
        private readonly SharedLock _lock = null;
        public ReadLock(SharedLock lockObject)
        {
            _lock = lockObject;
        }

        public IDisposable AcquireLock()
        {
            // Blocks, with no time limit, until no writer holds the lock.
            _lock.AcquireRead();
            return new DisposableLock(this);
        }

        public void ReleaseLock()
        {
            _lock.ReleaseRead();
        }
    }
}
