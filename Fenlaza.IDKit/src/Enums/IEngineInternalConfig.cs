namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// Various configuration parameters.
    /// </summary>
    public enum IEngineInternalConfig
    {
        /// <summary>
        /// Minutiae feature map buffer length.
        /// </summary>
        CfgIdentificationMinutiaeFeatureMapBufferLen = 5000,
        /// <summary>
        /// Minutiae feature map buffer.
        /// </summary>
        CfgIdentificationMinutiaeFeatureMapBuffer = 5001,
    }
}
