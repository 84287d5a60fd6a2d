using System;

namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// Matching modality.
    /// </summary>
    [Flags]
    public enum MatchingModality
    {
        /// <summary>
        /// Finger matching modality.
        /// </summary>
        Finger = 1,
        /// <summary>
        /// Face matching modality.
        /// </summary>
        Face = 2,
        /// <summary>
        /// Iris matching modality.
        /// </summary>
        Iris = 8,
        /// <summary>
        /// Any matching modality.
        /// </summary>
        All = 11
    }
}
