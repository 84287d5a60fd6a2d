/*
 * Owns a native engine user handle and guards it with a reader/writer lock. The constructor fails
 * on a zero handle. While the handle is non-zero, Dispose or the finalizer passes the object to
 * IDKit.FreeUser. ClearPointer zeroes the handle, after which the user counts as closed.
 */
using System;
using Fenlaza.IDKit.Locking;

namespace Fenlaza.IDKit
{
    public class User : IDisposable
    {
        private IntPtr NativeUserPtr { get; set; }

        internal SharedLock UserLock = new SharedLock();

        /// <summary>
        /// Throws InvalidOperationException once the user is closed; otherwise returns a fresh read
        /// view, and callers must still call AcquireLock on it.
        /// </summary>
        internal ILockable ReadLock
        {
            get
            {
                CheckClosed();
                return UserLock.Read();
            }
        }

        internal ILockable WriteLock
        {
            get
            {
                CheckClosed();
                return UserLock.Write();
            }
        }

        internal User()
        {
            IntPtr tmpUserPtr = Native.IEngine_InitUser();
            if (tmpUserPtr == IntPtr.Zero)
                throw new Fenlaza.Sdk.Commons.IEngineConnectorException("Failed to create new user. Please make sure that IDKit was initialized and free memory is available.");
            NativeUserPtr = tmpUserPtr;
        }

        /// <summary>
        /// Marks the user closed without freeing anything; IsClosed, the lock accessors and
        /// FreeUser all depend on the zero handle.
        /// </summary>
        internal void ClearPointer()
        {
            NativeUserPtr = IntPtr.Zero;
        }

        /// <summary>
        /// Runs only when Dispose did not reach SuppressFinalize.
        /// </summary>
        ~User()
        {
            FreeUser();
        }

        /// <summary>
        /// Checks whether this instance is closed.
        /// </summary>
        /// <returns><c>true</c> if this instance is closed; otherwise, <c>false</c>.</returns>
        public bool IsClosed()
        {
            return NativeUserPtr == IntPtr.Zero;
        }

        private void CheckClosed()
        {
            if (IsClosed())
                throw new InvalidOperationException("User is closed. IDKit cannot perform any operations on closed user.");
        }

        private void FreeUser()
        {
            if (!IsClosed())
                IDKit.FreeUser(this);
        }

        public void Dispose()
        {
            FreeUser();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="User"/> to <see cref="System.IntPtr"/>.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>The result of the conversion.</returns>
        /// <exception cref="System.ArgumentNullException">user</exception>
        public static implicit operator IntPtr(User user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            // Returns IntPtr.Zero for a closed user instead of throwing.
            return user.NativeUserPtr;
        }
    }
}
