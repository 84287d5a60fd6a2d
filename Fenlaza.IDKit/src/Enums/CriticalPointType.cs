namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// Types of critical points.
    /// </summary>
    public enum CriticalPointType : byte
    {
        /// <summary>
        /// Critical point core type.
        /// </summary>
        Core = 1,
        /// <summary>
        /// Critical point delta type.
        /// </summary>
        Delta = 2
    }
}
