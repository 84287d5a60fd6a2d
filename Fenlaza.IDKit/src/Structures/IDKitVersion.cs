namespace Fenlaza.IDKit.Structures
{
    /// <summary>
    /// Structure containing IDKit version.
    /// </summary>
    public struct IDKitVersion
    {
        /// <summary>
        /// IDKit library major version.
        /// </summary>
        public uint Major;
        /// <summary>
        /// IDKit library minor version.
        /// </summary>
        public uint Minor;	
    }
}
