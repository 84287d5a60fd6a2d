/*
 * Contract for a lock whose acquire call returns a handle that releases it.
 */
using System;

namespace Fenlaza.IDKit.Locking
{
    interface ILockable
    {
        IDisposable AcquireLock();
        void ReleaseLock();
    }
}
