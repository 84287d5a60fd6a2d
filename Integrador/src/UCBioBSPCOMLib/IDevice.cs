/*
 * Embedded COM interop interface, identified by its GUID, whose Open and Close methods each take
 * an int device id.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCBioBSPCOMLib
{
    [ComImport, Guid("DDAE8E90-C19A-4163-84AA-F019448EB15D"), TypeIdentifier]
    public interface IDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x19)]
        void Open(int nDeviceID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1b)]
        void Close(int nDeviceID);
    }
}
