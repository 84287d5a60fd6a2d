/*
 * Embedded COM interface for building up a user record and writing it to a terminal. Its
 * properties are set-only, so nothing written through them can be read back here, and calling code
 * must keep its own copy of the values. InitUserData, SetCardData, SetAuthType, SetAccessDate,
 * SetDuressFinger and AddFingerData supply the record's data. AddUserToTerminal then takes a
 * client id, a terminal id and an IsOverwrite int flag.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UCSAPICOMLib
{
    [ComImport, TypeIdentifier, Guid("3F9B4D9B-9B23-4127-BD20-44D8194105BF")]
    public interface IServerUserData
    {
        [DispId(1)]
        int UserID { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] set; }
        [DispId(2)]
        string UserName { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)]
        string UniqueID { [MethodImpl(MethodImplOptions.InternalCall), DispId(3)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(6)]
        int IsIdentify { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] set; }
        [DispId(7)]
        int IsAdmin { [MethodImpl(MethodImplOptions.InternalCall), DispId(7)] set; }
        [DispId(8)]
        string Password { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void SetAuthType(int AndOperation, int Finger, int FPCard, int Password, int Card, int CardID);
        /// <summary>
        /// Each date is passed as separate year, month and day ints; for example, a DateTime d is
        /// passed as d.Year, d.Month and d.Day for both the start and the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        void SetAccessDate(int AccessDateType, int StartYear, int StartMonth, int StartDay, int EndYear, int EndMonth, int EndDay);
        /// <summary>
        /// bInitialize is an int flag, and RFID is marshaled as a BSTR string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        void SetCardData(int bInitialize, [MarshalAs(UnmanagedType.BStr)] string RFID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        void AddUserToTerminal(int ClientID, int TerminalID, int IsOverwrite);
        [DispId(0x11)]
        int IsCheckSimilarFinger { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)]
        void InitUserData();
        [DispId(0x13)]
        int IsFace1toN { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)] set; }
        [DispId(20)]
        int AuthType { [MethodImpl(MethodImplOptions.InternalCall), DispId(20)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)]
        void SetDuressFinger(int FingerID, int Value);
        /// <summary>
        /// Both finger payloads are VARIANT objects, marshaled through UnmanagedType.Struct.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x19)]
        void AddFingerData(int FingerID, int FPDataType, [MarshalAs(UnmanagedType.Struct)] object FPData1, [MarshalAs(UnmanagedType.Struct)] object FPData2);
        [DispId(0x1a)]
        int IsBlacklist { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1a)] set; }
    }
}
