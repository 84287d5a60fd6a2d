/*
 * Embedded COM interface for terminal options, all held as read-write int properties.
 * GetOptionFromTerminal and SetOptionToTerminal each take a client id and a terminal id, which
 * fits a sequence of reading the options, changing them and writing them back. Three of the flag
 * properties share names with Authentication, Application and Antipassback, while flagServer and
 * AccessLevel have no partner.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCSAPICOMLib
{
    [ComImport, Guid("BA32AAD4-185C-4495-A545-219B5966E74A"), TypeIdentifier]
    public interface ITerminalOption
    {
        /// <summary>
        /// Each property's getter and setter use the same DispId, so a single dispatch id serves
        /// both reading and writing.
        /// </summary>
        [DispId(5)]
        int flagAuthentication { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] [param: In] set; }
        [DispId(6)]
        int flagApplicaction { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] [param: In] set; }
        [DispId(7)]
        int flagAntipassback { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] [param: In] set; }
        [DispId(9)]
        int flagServer { [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(9)] [param: In] set; }
        /// <summary>
        /// The values are raw ints with no enum type attached.
        /// </summary>
        [DispId(0x12)]
        int Authentication { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)] [param: In] set; }
        [DispId(0x13)]
        int Application { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)] [param: In] set; }
        [DispId(0x14)]
        int Antipassback { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x14)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x14)] [param: In] set; }
        [DispId(0x16)]
        int AccessLevel { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)] [param: In] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1f)]
        void GetOptionFromTerminal(int ClientID, int TerminalID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x20)]
        void SetOptionToTerminal(int ClientID, int TerminalID);
    }
}
