using System;

namespace MiveMex.Controller.Virdi
{
    /// <summary>
    /// The parts of a Virdi terminal user that AddEditUserToTerminal writes through the server user
    /// data: identity, authentication flags, access flags, validity and fingerprint settings.
    /// </summary>
    public class UserInfo
    {
        public class BasicInfo
        {
            public string name { get; set; }
            public string userID { get; set; }
            public string uniqueID { get; set; }
        }

        public class Properties
        {
            public bool isAdmin { get; set; }
            public bool isAndOperation { get; set; }
            public bool isCard { get; set; }
            public bool isCardID { get; set; }
            public bool isFingerprint { get; set; }
            public bool isFPCard { get; set; }
            public bool isIdentify { get; set; }
            public bool isPassword { get; set; }
        }

        public class AccessFlag
        {
            public bool isBlacklist { get; set; }
            public bool isExceptPassback { get; set; }
            public bool isFace1toN { get; set; }
        }

        public class AccessAuthority
        {
            public DateTime startDate { get; set; }
            public DateTime endtDate { get; set; }
        }

        public class FingerPrint
        {
            public int securityLevel { get; set; }
        }
    }
}
