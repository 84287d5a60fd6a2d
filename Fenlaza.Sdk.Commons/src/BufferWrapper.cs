/*
 * Owns a block of unmanaged memory from Marshal.AllocHGlobal and moves bytes between it and
 * managed arrays. Buffer hands out the raw pointer for native calls. Data copies the whole block
 * out, or copies an array in. Dispose or the finalizer frees the block once, and after that Buffer
 * and Data throw IEngineConnectorException.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenlaza.Sdk.Commons
{
    public class BufferWrapper : IDisposable
    {
        private IntPtr _nativeBuffer = IntPtr.Zero;
        private bool _disposed;
        private int _nativeSize;
        
        private const string ERROR_MESSAGE_DISPOSED = "BufferWrapper is disposed.";
        private const string ERROR_MESSAGE_LENGTH = "Length of " + nameof(BufferWrapper) + " is bigger than native size.";

        /// <summary>
        /// The block's contents are not set here, so Data returns whatever the allocation held
        /// until something is written.
        /// </summary>
        public BufferWrapper(int size)
        {
            _nativeSize = size;
            _nativeBuffer = Marshal.AllocHGlobal(size);
        }

        /// <summary>
        /// With null data nothing is allocated: Size stays 0 and Data returns null.
        /// </summary>
        public BufferWrapper(byte[] data)
        {
            if (data != null)
            {
                _nativeSize = data.Length;
                _nativeBuffer = Marshal.AllocHGlobal(data.Length);

                try
                {
                    Data = data;
                }
                catch
                {
                    Marshal.FreeHGlobal(_nativeBuffer);
                    // The pointer is cleared because the finalizer still runs on an object whose
                    // constructor threw, and DoDispose would otherwise free the block a second
                    // time.
                    _nativeBuffer = IntPtr.Zero;

                    throw;
                }
            }
        }

        ~BufferWrapper()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        public IntPtr Buffer
        {
            get
            {
                return _disposed ? throw new IEngineConnectorException(ERROR_MESSAGE_DISPOSED) : _nativeBuffer;
            }
        }

        public int Size
        {
            get
            {
                return _nativeSize;
            }
        }

        public byte[] Data
        {
            get
            {
                if (_disposed)
                {
                    throw new IEngineConnectorException(ERROR_MESSAGE_DISPOSED);
                }

                if (_nativeBuffer == IntPtr.Zero)
                {
                    return null;
                }

                var managedArray = new byte[_nativeSize];
                // Copies the full block, so after a 3-byte array is written into an 8-byte buffer
                // this returns 8 bytes, with the last 5 unchanged.
                Marshal.Copy(_nativeBuffer, managedArray, 0, _nativeSize);
                return managedArray;
            }

            set
            {
                if (_disposed)
                {
                    throw new IEngineConnectorException(ERROR_MESSAGE_DISPOSED);
                }

                if (value != null)
                {
                    if (value.Length > _nativeSize)
                    {
                        throw new IEngineConnectorException(ERROR_MESSAGE_LENGTH);
                    }

                    // A shorter array overwrites only the leading bytes.
                    Marshal.Copy(value, 0, _nativeBuffer, value.Length);
                }
            }
        }

        private void DoDispose()
        {
            // The flag makes a second call do nothing.
            if (!_disposed)
            {
                if (_nativeBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_nativeBuffer);
                    _nativeBuffer = IntPtr.Zero;
                    // Size reads 0 once the block is gone.
                    _nativeSize = 0;
                }
                _disposed = true;
            }
        }        
    }
}
