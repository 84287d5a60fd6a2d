namespace Fenlaza.IDKit.Enums
{
    public enum ExtractorAlgorithmSpeed
    {
        /// <summary>
        /// Standard algorithm used in one to many identification. Slowest but yilds best results for small crops.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Fast algorithm used in one to many identification. Faster but doesn't yield good results for small crops.
        /// </summary>
        Fast = 2,
       /// <summary>
        /// Very fast algorithm used in one to many identification. The fastest but yields minimal results for small crops.
        /// </summary>
        Fastest = 4,
        /// <summary>
        /// Self configuring algorithm.
        /// </summary>
        Afis = 8
    }
}
