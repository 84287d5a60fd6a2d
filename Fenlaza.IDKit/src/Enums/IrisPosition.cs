namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// Enum indicating position (left or right) of the iris in image
    /// </summary>
    public enum IrisPosition
    {
        /// <summary>
        /// Position of iris in image is unknown.
        /// </summary>
        UnknownEye = 0,
        /// <summary>
        /// Defines position of right iris in image. For example iris segmentation preferes to process right iris. 
        /// If original left iris image will be mirrored to be right iris, user has to set it to preferred value for segmentation..
        /// </summary>
        RightEye = 1,
        /// <summary>
        /// Defines position of left iris in image. For example iris segmentation doesn't prefere to process left iris need to be 
        /// mirrored to be right iris.
        /// </summary>
        LeftEye = 2
    }
}
