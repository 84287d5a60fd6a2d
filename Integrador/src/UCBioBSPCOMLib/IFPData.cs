/*
 * Embedded COM interface for fingerprint data. TotalFingerCount gives a count, the FingerID
 * indexer maps a position to a finger id, and the SpecialName getters return a sample's length and
 * data for a finger id and sample index. Import and Export move data in and out, with the data
 * formats passed as plain ints.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCBioBSPCOMLib
{
    [ComImport, Guid("87450463-7204-4B26-90B4-5A90E38C6FE4"), TypeIdentifier]
    public interface IFPData
    {
        [DispId(3)]
        int TotalFingerCount { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] get; }
        /// <summary>
        /// IndexerName makes this member appear as FingerID to COM and to other languages, while C#
        /// code still uses bracket syntax.
        /// </summary>
        [IndexerName("FingerID"), DispId(4)]
        int this[int nIndex] { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(6)]
        int get_FPSampleDataLength(int nFingerID, int nSampleIdx);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(7)] [return: MarshalAs(UnmanagedType.Struct)]
        object get_FPSampleData(int nFingerID, int nSampleIdx);
        [DispId(8)]
        string TextFIR { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        void Export([MarshalAs(UnmanagedType.Struct)] object storedFIR, int nDestFPDataType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        void Import(int bInitialize, int nFingerID, int nPurpose, int nSrcFPDataType, int nFPDataSize, [MarshalAs(UnmanagedType.Struct)] object FPData1, [Optional, MarshalAs(UnmanagedType.Struct), In] object FPData2);
    }
}
