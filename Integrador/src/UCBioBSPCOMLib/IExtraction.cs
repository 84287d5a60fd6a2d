/*
 * Embedded COM interface: Enroll takes a payload and an optional stored FIR as VARIANTs, and
 * TextFIR returns a BSTR string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCBioBSPCOMLib
{
    [ComImport, Guid("CCEC5D19-83A5-404F-AC36-82E795B4A497"), TypeIdentifier]
    public interface IExtraction
    {
        [DispId(3)]
        string TextFIR { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        void Enroll([MarshalAs(UnmanagedType.Struct)] object payload, [Optional, MarshalAs(UnmanagedType.Struct), In] object storedFIR);
    }
}
