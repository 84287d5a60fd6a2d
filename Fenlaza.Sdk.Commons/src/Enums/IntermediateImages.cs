/*
 * Groups four RawImage references under one object. The constructor stores them as given without
 * copying, and the public fields can be replaced afterwards.
 */
namespace Fenlaza.Sdk.Commons.Enums
{
    public class IntermediateImages
    {
        public RawImage SkeletonImage;
        public RawImage FilteredImage;
        public RawImage BinarizedImage;
        public RawImage BlockMask;

        public IntermediateImages (RawImage skeletonImage, RawImage filteredImage, RawImage binarizedImage, RawImage blockMask)
        {
            SkeletonImage = skeletonImage;
            FilteredImage = filteredImage;
            BinarizedImage = binarizedImage;
            BlockMask = blockMask;
        }
    }
}
