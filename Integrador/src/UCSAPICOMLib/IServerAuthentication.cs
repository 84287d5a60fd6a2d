/*
 * Embedded COM interface for sending authentication info and results to a terminal. SetAuthType
 * takes six int flags, both Send methods take a terminal id and a user id, and DeviceID is
 * read-only. Every flag and result travels as an int, while AuthorizedTime is passed as a BSTR
 * string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCSAPICOMLib
{
    [ComImport, Guid("D8C41F7C-5A15-451C-9313-A75AB8D4B7C9"), TypeIdentifier]
    public interface IServerAuthentication
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void SetAuthType(int AndOperation, int Finger, int FPCard, int Password, int Card, int CardID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void SendAuthInfoToTerminal(int TerminalID, int UserID, int IsAccessibility, int ErrorCode);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void SendAuthResultToTerminal(int TerminalID, int UserID, int IsAccessibility, int IsVistor, int IsAuthorized, [MarshalAs(UnmanagedType.BStr)] string AuthorizedTime, int ErrorCode);
        [DispId(4)]
        int DeviceID { [MethodImpl(MethodImplOptions.InternalCall), DispId(4)] get; }
    }
}
