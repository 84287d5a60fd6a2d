namespace Fenlaza.IDKit.Structures
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// License information class
    /// </summary>
    public class LicenseInformation
    {
        /// <summary>
        /// Hardware ID [0x00000000 - _]
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.I1)] public byte[] HwId;
        /// <summary>
        /// Client ID [0x00000000 - _]
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.I1)] public byte[] ClientId;
        /// <summary>
        /// License file location
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I1)] public byte[] LicenseFileLocation;
        /// <summary>
        /// User limitation (-1 = N/A)
        /// </summary>
        public int UserLimit;
        /// <summary>
        /// Client limitation (-1 = N/A)
        /// </summary>
        public int ClientLimit;
        /// <summary>
        /// Expiration year
        /// </summary>
        public int ExpirationYear;
        /// <summary>
        /// Expiration month
        /// </summary>
        public int ExpirationMonth;
        /// <summary>
        /// Expiration day
        /// </summary>
        public int ExpirationDay;

        internal LicenseInformation() { }
    }
}
