/*
 * Embedded COM interface for access-log records. GetAccessLogFromTerminal takes a client id, a
 * terminal id and a log type, and every other member is a read-only property except
 * SetFingerImageSend. Values that behave like booleans, such as IsAuthorized, come back as ints.
 * DateTime arrives as a BSTR string, so it must be parsed before it can be used as a date.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCSAPICOMLib
{
    [ComImport, Guid("44BFEE57-75E3-4300-86A6-B29BFB60D849"), TypeIdentifier]
    public interface IAccessLogData
    {
        [DispId(1)]
        int UserID { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }
        [DispId(2)]
        string DateTime { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(4)]
        int AuthType { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }
        [DispId(5)]
        int IsAuthorized { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; }
        [DispId(6)]
        string RFID { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void GetAccessLogFromTerminal(int ClientID, int TerminalID, int LogType);
        [DispId(15)]
        int FingerImageLength { [MethodImpl(MethodImplOptions.InternalCall), DispId(15)] get; }
        /// <summary>
        /// The image comes back as a VARIANT object, and FingerImageLength reports its size.
        /// </summary>
        [DispId(16)]
        object FingerImageData { [MethodImpl(MethodImplOptions.InternalCall), DispId(16)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(17)]
        void SetFingerImageSend(int IsSend);
        [DispId(20)]
        int ReaderID { [MethodImpl(MethodImplOptions.InternalCall), DispId(20)] get; }
    }
}
