// Stand-in for the Virdi UCSAPI COM server library (UCSAPICOMLib), which only exists on Windows as a COM server.
// Only the types that the interop interfaces in Integrador/src/UCSAPICOMLib do not already hold: the UCSAPI server
// object and the terminal user-data interface. No Virdi terminal can reach this machine: ServerStart listens for
// none, commands to a terminal set ErrorCode to "terminal not connected", and the terminal user data stays empty.
using System;

namespace UCSAPICOMLib
{
    public interface ITerminalUserData
    {
        int UserID { get; }
        string UserName { get; }
        int CardNumber { get; }
        string Password { get; }
        string StartAccessDate { get; }
        string EndAccessDate { get; }
        int TotalFingerCount { get; }
        int CurrentIndex { get; }
        int TotalNumber { get; }
        /// <summary>The user's card serials (RFID), 0..CardNumber-1.</summary>
        string this[int index] { get; }
        int get_FingerID(int index);
        object get_FPSampleData(int fingerId, int sampleIndex);
        void GetUserCountFromTerminal(int clientId, int terminalId);
        void GetUserDataFromTerminal(int clientId, int terminalId, int userId);
        void GetUserInfoListFromTerminal(int clientId, int terminalId);
        void DeleteUserFromTerminal(int clientId, int terminalId, int userId);
        void DeleteAllUserFromTerminal(int clientId, int terminalId);
    }

    public class UCSAPI
    {
        /// <summary>Error code of the last call: 0 success; 0x0301 no terminal connected with that id.</summary>
        public const int ERROR_TERMINAL_NOT_CONNECTED = 0x0301;

        private readonly TerminalUserDataObject terminalUserData;

        public UCSAPI()
        {
            terminalUserData = new TerminalUserDataObject(this);
        }

        public int ErrorCode { get; internal set; }
        public bool Started { get; private set; }

        // The terminal events of the COM server; with no terminal reaching this machine none of them is raised.
        public event Action<int, string> EventTerminalConnected;
        public event Action<int> EventTerminalDisconnected;
        public event Action<int, int> EventGetTerminalOption;
        public event Action<int, int> EventSetTerminalOption;
        public event Action<int, int> EventGetUserData;
        public event Action<int> EventRealTimeAccessLog;
        public event Action<int, int, int, string> EventVerifyCard;
        public event Action<int, int, int, int, int, object> EventVerifyFinger1toN;
        public event Action<int, int, int, int, string> EventVerifyPassword;
        public event Action<int, int, int, int, int, object> EventVerifyFinger1to1;
        public event Action<int, int, int, int, int> EventTerminalStatus;
        public event Action<int, int, int, object, string> EventACUStatus;
        public event Action<int, int> EventSetTATime;
        public event Action<int, int> EventSetTAFunction;
        public event Action<int, int, int> EventSetAccessControlData;
        public event Action<int> EventPictureLog;
        public event Action<int, int> EventOpenDoor;
        public event Action<int, int> EventGetUserInfoList;
        public event Action<int, int, int, int> EventGetUserCount;
        public event Action<int, int, int> EventGetTAFunction;
        public event Action<int, int, int> EventGetAccessLogCount;
        public event Action<int, int> EventGetAccessLog;
        public event Action<int, int, string> EventFirmwareVersion;
        public event Action<int, int, int, int> EventFirmwareUpgrading;
        public event Action<int, int> EventFirmwareUpgraded;
        public event Action<int> EventFingerImageData;
        public event Action<int, int, int> EventDeleteUser;
        public event Action<int, int> EventDeleteAllUser;
        public event Action<int, int, int, int> EventControlPeripheralDevice;
        public event Action<int, int> EventAuthTypeWithUserID;
        public event Action<int, string> EventAuthTypeWithUniqueID;
        public event Action<int, int> EventAntipassback;
        public event Action<int, int, int> EventAddUser;
        public event Action<int, int, int, int> EventUserFileUpgrading;
        public event Action<int, int> EventUserFileUpgraded;
        public event Action<int, int> EventPrivateMessage;
        public event Action<int, int> EventPublicMessage;
        public event Action<int, int, int, int, int> EventEmergency;
        public event Action<int, int> EventSetEmergency;
        public event Action<int, int, int, int> EventTerminalControl;
        public event Action<int, int, int, int, object> EventRegistFace;
        public event Action<int, int, int, object, string> EventGetOptionFromACU;
        public event Action<int, int> EventSetOptionToACU;
        public event Action<int, int, int> EventGetLockScheduleFromACU;
        public event Action<int, int> EventSetLockScheduleToACU;
        public event Action<int, int, int, int, int, int> EventAlarmFromACU;
        public event Action<int, int> EventAuthTypeWithUserID2;
        public event Action<int, string> EventAuthTypeWithUniqueID2;

        public object TerminalUserData => terminalUserData;
        public object ServerUserData => null;
        public object ServerAuthentication => null;
        public object AccessLogData => null;
        public object TerminalOption => null;

        /// <summary>
        /// This only records Started and clears ErrorCode. maxTerminal and port are ignored and no
        /// socket is opened, so EventTerminalConnected never follows. The UCSAPI COM server, by
        /// contrast, accepts terminal connections on that port.
        /// </summary>
        public void ServerStart(int maxTerminal, int port)
        {
            Started = true;
            ErrorCode = 0;
        }

        public void ServerStop()
        {
            Started = false;
            ErrorCode = 0;
        }

        public void GetFirmwareVersionFromTerminal(int clientId, int terminalId) { ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
        public void OpenDoorToTerminal(int clientId, int terminalId) { ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
        public void SetDoorStatusToACU(int clientId, int terminalId, int doorStatus, int doorNumber) { ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }

        private class TerminalUserDataObject : ITerminalUserData
        {
            private readonly UCSAPI api;

            public TerminalUserDataObject(UCSAPI api)
            {
                this.api = api;
            }

            public int UserID => 0;
            public string UserName => "";
            public int CardNumber => 0;
            public string Password => "";
            public string StartAccessDate => "";
            public string EndAccessDate => "";
            public int TotalFingerCount => 0;
            public int CurrentIndex => 0;
            public int TotalNumber => 0;
            public string this[int index] => throw new ArgumentOutOfRangeException(nameof(index));
            public int get_FingerID(int index) { return 0; }
            public object get_FPSampleData(int fingerId, int sampleIndex) { return null; }
            /// <summary>
            /// Each of these requests only sets ERROR_TERMINAL_NOT_CONNECTED on the owning UCSAPI
            /// and raises no event. The COM server instead sends the request to the terminal and
            /// reports the answer through an event such as EventGetUserCount.
            /// </summary>
            public void GetUserCountFromTerminal(int clientId, int terminalId) { api.ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
            public void GetUserDataFromTerminal(int clientId, int terminalId, int userId) { api.ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
            public void GetUserInfoListFromTerminal(int clientId, int terminalId) { api.ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
            public void DeleteUserFromTerminal(int clientId, int terminalId, int userId) { api.ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
            public void DeleteAllUserFromTerminal(int clientId, int terminalId) { api.ErrorCode = ERROR_TERMINAL_NOT_CONNECTED; }
        }
    }
}
