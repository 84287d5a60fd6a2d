using System;

namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// IEngine exceptions are thrown by the engine to indicate a serious error at 
    /// the server/client side or for wrong usage of the API. 
    /// </summary>
    public enum IEngineExceptionCode
    {
        /// <summary>
        /// no error
        /// </summary>
        NoError = 0,
        /// <summary>
        /// given parameter of foreign scope is wrong
        /// </summary>
        BadParam = 1101,
        /// <summary>
        /// there is no fingerprint assigned to the user to store the generated
        /// FingerPrintTemplate/image in the connected database
        /// </summary>
        NoFingerprint = 1102,
        /// <summary>
        /// database field not opened, because of wrong connection credentials
        /// </summary>
        DbOpen = 1111,
        /// <summary>
        /// critical internal database error
        /// </summary>
        DbFailed = 1112,
        /// <summary>
        /// open database field with read and write access, but current access for
        /// this db is read only
        /// </summary>
        DbOpenAccessDenied = 1113,
        /// <summary>
        /// image contains captured nothing
        /// </summary>
        BlankImage = 1114,
        /// <summary>
        /// invalid image format (not supported/unknown image file)
        /// </summary>
        BadImage = 1115,
        /// <summary>
        /// error while loading the borland runtime library
        /// </summary>
        Init = 1116,
        /// <summary>
        /// error occured while accessing a file (file not found etc)
        /// </summary>
        File = 1117,
        /// <summary>
        /// bad user operation (using unitialized user)
        /// </summary>
        BadUser = 1118,
        /// <summary>
        /// bad index (templatenumber bigger than number of stored templates for
        /// user)
        /// </summary>
        BadIndex = 1119,
        /// <summary>
        /// error in memory management
        /// </summary>
        Memory = 1120,
        /// <summary>
        /// the parameter must not be NULL
        /// </summary>
        NullParam = 1121,
        /// <summary>
        /// any other error which could not be specified within the system error
        /// code field
        /// </summary>
        Other = 1122,
        /// <summary>
        /// there is no image trough which a template can be calculated
        /// </summary>
        NoImage = 1123,
        /// <summary>
        /// internal error while searching in the connected database. The contents
        /// of this exception have to be checked by the chip manufacturers
        /// </summary>
        Internal = 1124,
        /// <summary>
        /// While trying to search in the server with a given user id, this user id
        /// could not be found in the server database
        /// </summary>
        NonExistingId = 1125,
        /// <summary>
        /// A user id is duplicated. please check you database
        /// </summary>
        DuplicateId = 1126,
        /// <summary>
        /// The last user id,released by the user creation or database access, is not used
        /// </summary>
        BadUserId = 1127,
        /// <summary>
        /// The database is full. No more insert operation is possible
        /// </summary>
        DbFull = 1128,
        /// <summary>
        /// Corrupt or invalid license file - necessary license file for operating the engine (function: cIDKitOpen())
        /// </summary>
        BadLicense = 1129,
        /// <summary>
        /// license for operating the engine is out of date (function: cIDKitOpen())
        /// </summary>
        ExpiredLicense = 1130,
        /// <summary>
        /// A DLL, which is needed for operating the engine, is missing (function: cIDKitOpen())
        /// </summary>
        MissingDll = 1131,
        /// <summary>
        /// Wrong format, checksum error, etc.
        /// </summary>
        BadFormat = 1132,
        /// <summary>
        /// E.g. parameter is outside the valid range
        /// </summary>
        BadValue = 1133,
        /// <summary>
        /// Psnr to low for the defined optimized streaming
        /// </summary>
        InconsistentSize = 1134,
        /// <summary>
        /// bad-quality fingerprint (low-quality),
        /// is for function to call when operating
        /// the engine (function: cIDKitCalculateTemplate()) [for identification, verification and templateextraction]
        /// </summary>
        BadTemplate = 1135,
        /// <summary>
        /// Syntax error in the sql query
        /// </summary>
        QuerySyntax = 1136,
        /// <summary>
        /// fingerprint of incompatible size or quality --> indentification or verification (templateextraction) not possible
        /// </summary>
        IncompatibleTemplate = 1137,
        /// <summary>
        /// Error while indexing. Check attributes for faults
        /// </summary>
        SearchIndex = 1138,
        /// <summary>
        /// Corrupted/invalid license file (crypt key is missing or incorrect)
        /// </summary>
        BadCryptKey = 1140,
        /// <summary>
        /// Generic/unknown error during SSL connection (client side)
        /// </summary>
        Ssl = 1141,
        /// <summary>
        /// Total number of user limit exceeded (given in license file)
        /// </summary>
        UserFull = 1142,
        /// <summary>
        /// A table is missing during connection establishment. This indicates that
        /// 	 the database structure is out of date.
        /// </summary>
        DbMissingTable = 1143,
        /// <summary>
        /// A value (e.g. column) has an incompatible version, according to current engine version
        /// </summary>
        DbBadVersion = 1144,
        /// <summary>
        /// A strictly limited internal database is full. No more insert operation is possible
        /// </summary>
        IntDbFull = 1145,
        /// <summary>
        /// image-dimensions are too small (low-quality) --> indentification or templateextraction not possible (function: cIDKitExtractImage())
        /// </summary>
        SmallImage = 1146,
        /// <summary>
        /// image-dimensions are too big
        /// </summary>
        BigImage = 1147,
        /// <summary>
        /// Invalid resolution of image, resolution DPI must be 500, 512, 690, 1000 or 1024
        /// </summary>
        BadDpi = 1148,
        /// <summary>
        /// exceeds maximum number of allowed faces
        /// </summary>
        TooManyFaces = 1149,
        /// <summary>
        /// Function or parameter is not implemented
        /// </summary>
        NotImplemented = 1150,
        /// <summary>
        /// Mask error (mask size mismatches image or template size)
        /// </summary>
        BadMask = 1151,
        /// <summary>
        /// No fingerprint, face or iris template is present in master table for fused verification (cIDKitVerifyGalleryUser function). Or, in galery table the same user exists but
        /// there is no any fingerprint, face or iris template for fusion cIDKitGetMasterTablesInfo()
        /// </summary>
        NoTemplates = 1160,
        /// <summary>
        /// No info was found about used internal database (cIDKitGetMasterTablesInfo() function)
        /// </summary>
        NoFaces = 1161,
        /// <summary>
        /// NoIris
        /// </summary>
        NoIris = 1163,
        /// <summary>
        /// Template data may be inconsistent (stored template is shorter than expected by header)
        /// </summary>
        SomeTemplateDataMissing = 1164,
        /// <summary>
        /// General server failure
        /// </summary>
        SrvFailed = 1201,
        /// <summary>
        /// This exception should never occur
        /// </summary>
        Constr = 1202,
        /// <summary>
        /// Wrong connection type selected, e.g. ssl available but not selected
        /// </summary>
        ConType = 1203,
        /// <summary>
        /// The user tried to use some features without opening/being connected to any database before
        /// </summary>
        NotConnected = 1204,
        /// <summary>
        /// This exception appears when client is trying to connect to server, but 
        /// maximum number of allowed clients has been reached. (CAIDKitConnection.connect())
        /// </summary>
        MaxClients = 1205,
        /// <summary>
        /// Obsolete - Distributed feature is not supported!
        /// No nodes are present in informer for collection available connections
        /// </summary>
        [Obsolete("Replaced by IEngineExceptionCode.Temporary")]
        NoNode = 1206,
        /// <summary>
        /// Obsolete - Distributed feature is not supported!
        /// Accessed node is disconnected
        /// </summary>
        [Obsolete("Replaced by IEngineExceptionCode.Temporary")]
        NodeDisconnected = 1207,
        /// <summary>
        /// Temporary server failure - client should repeat the request after some timeout
        /// </summary>
        Temporary = 1208,
        /// <summary>
        /// General protocol error, for example when messages is transmitted in wrong order
        /// </summary>
        Protocol = 1209,
        /// <summary>
        /// Incorrect password entered client-side when connecting
        /// </summary>
        Password = 1210,
        /// <summary>
        /// Requested operation is not supported, e.g. user list retrieval is only available on RO servers
        /// </summary>
        NotSupported = 1211,
        /// <summary>
        /// Error when communicating via Soap protocol
        /// </summary>
        SoapFailed = 1212,
        /// <summary>
        /// Please create your own user.
        /// </summary>
        TemporaryNotAllowed = 1213,
        /// <summary>
        /// Cannot write database - server is read-only
        /// </summary>
        NotAllowedInRoMode = 1214,
        /// <summary>
        /// Plugin cannot be loaded, missing file?, wrong version number?
        /// </summary>
        PluginCannotLoad = 1300,
        /// <summary>
        /// No plugins are available
        /// </summary>
        PluginUnknown = 1301,
        /// <summary>
        /// Plugin not found by UID
        /// </summary>
        PluginNotFound = 1302,
        /// <summary>
        /// Plugins have the same UID
        /// </summary>
        PluginDuplicated = 1303,
        /// <summary>
        /// Template size returned by plugin is not equal plugin predefined block size
        /// </summary>
        PluginUidInconsistency = 1304,
    }
}
