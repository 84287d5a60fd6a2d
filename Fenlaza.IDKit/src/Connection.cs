/*
 * Wraps one native connection handle: the constructor obtains it and makes it this thread's
 * selected connection, and Dispose, Close or the finalizer release it under the write lock. After
 * release, Select throws, so inherited calls that select this connection fail.
 */
using System;
using Fenlaza.IDKit.Locking;


namespace Fenlaza.IDKit
{
    public class Connection : BaseConnection, IDisposable
    {
        private const string ALREADY_DISPOSED_MESSAGE = "Connection was already closed.";

        private readonly SharedLock _connectionLock = new SharedLock();

        private volatile bool _disposed;

        public Connection()
        {
            InitConnection();
        }

        ~Connection()
        {
            ReleaseConnection();
        }

        public void Dispose()
        {
            ReleaseConnection();
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseConnection()
        {
            using (_connectionLock.Write().AcquireLock())
            {
                if (!_disposed)
                {
                    CloseConnection();
                    // ThisThreadConnection would otherwise still point at the closed connection,
                    // so this thread switches back to the default one.
                    if (ThisThreadConnection == this)
                        IDKit.GetDefaultConnection().Select();
                }
                // Set even on repeat calls, so a second Dispose or the finalizer skips
                // CloseConnection.
                _disposed = true;
            }
        }

        public void Close()
        {
            Dispose();
        }

        public override void Select()
        {
            if (_disposed)
                throw new ObjectDisposedException(ALREADY_DISPOSED_MESSAGE);
            base.Select();
        }

        private void InitConnection()
        {
            if (_disposed)
                throw new ObjectDisposedException("This defaultConnection instance was already closed");
            if (ConnectionPtr != IntPtr.Zero)
                throw new InvalidOperationException("InitConnection was called already.");

            ConnectionPtr = HandlePtrNativeCall(Native.IEngine_InitConnection, "Cannot initialize new defaultConnection");
            // Makes the new handle this thread's current connection right away.
            Select();
        }

        private void CloseConnection()
        {
            if (_disposed)
                throw new ObjectDisposedException("Connection instance was already closed");

            if (ConnectionPtr == IntPtr.Zero)
                return;

            HandleNativeCall(() => Native.IEngine_CloseConnection(ConnectionPtr));
            // Zeroing the field keeps a later close from passing the same handle again.
            ConnectionPtr = IntPtr.Zero;
        }
    }
}
