namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// Determines type of image for iris extraction
    /// </summary>
    /// <remarks>
    /// The value of this enumeration is also given
    /// to handling for image image acquisition
    /// </remarks>
    public enum IrisImageType
    {
        /// <summary>
        /// Default type of image
        /// </summary>
        IrisImageTypeDefault = 0,
        /// <summary>
        /// Image type is ISO/IEC 19794-6 Type 2 designed for human. Example of input file dimension: 2560x1920, expected iris diameter in size of image dimension 45% - [50 - 75 px], unstructured iris template
        /// </summary>
        IrisImageTypeIsoType2 = 1,
        /// <summary>
        /// Image type is ISO/IEC 19794-6 Type 3 designed for human. Example of input file dimension: 640x480, expected iris diameter in size of image dimension 35% - [100 - 200 px], unstructured iris template
        /// </summary>
        IrisImageTypeIsoType3 = 2,
        /// <summary>
        /// Image type is ISO/IEC 19794-6 Type 7 designed for forensic. Example of input file dimension: 1600x1200, expected iris diameter in size of image dimension 30% - [50 - 70 px], unstructured iris template
        /// </summary>
        IrisImageTypeIsoType7 = 3
    }
}
