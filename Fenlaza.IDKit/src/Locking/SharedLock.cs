/*
 * Wraps a ReaderWriterLock and hands out ReadLock or WriteLock views of it. Each view acquires
 * with an unlimited wait and releases through a disposable handle, so only one writer or any
 * number of readers hold it at a time.
 */
namespace Fenlaza.IDKit.Locking
{
    class SharedLock
    {
        private readonly System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();


        internal void AcquireRead()
        {
            // A timeout of -1 waits indefinitely.
            _lock.AcquireReaderLock(-1);
        }

        internal void AcquireWrite()
        {
            _lock.AcquireWriterLock(-1);
        }

        internal void ReleaseRead()
        {
            _lock.ReleaseReaderLock();
        }

        internal void ReleaseWrite()
        {
            _lock.ReleaseWriterLock();
        }

        /// <summary>
        /// Each call returns a new view over the same underlying lock.
        /// </summary>
        public ReadLock Read()
        {
            return new ReadLock(this);
        }

        public WriteLock Write()
        {
            return new WriteLock(this);
        }
    }
}
