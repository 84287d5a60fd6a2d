/*
 * Supplies the engine's own text for an error code as the exception message.
 */
using System.Runtime.InteropServices;
using Fenlaza.Sdk.Commons;
using Fenlaza.IDKit.Enums;

namespace Fenlaza.IDKit.Helpers
{
    class ExceptionInitializer : IEngineExceptionInitializer
    {
        public ExceptionInitializer(int errorCode) : base(errorCode) { }

        /// <summary>
        /// A message describing exception
        /// </summary>
        public override string Message
        {
            // Fetched from the native library on each read and converted from an ANSI C string.
            get { return Marshal.PtrToStringAnsi(Native.IEngine_GetErrorMsg(ErrorCode)); }
        }
    }
}
