/*
 * Size helpers for downscaling an image so that its longer side fits a given maximum.
 */
namespace VelraNia.Mobile.Storage
{
    public class ImageDimension
    {
        public int Width { get; }

        public int Height { get; }

        private ImageDimension(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        ///     Checks whether the width or the height exceeds the given maximum
        /// </summary>
        public static bool ShouldResize(int maxWidthOrHeight, int originalWidth, int originalHeight)
        {
            return originalWidth > maxWidthOrHeight || originalHeight > maxWidthOrHeight;
        }

        /// <summary>
        /// Divides both sides by the ratio of the longer side to the maximum, truncating the
        /// results: with a maximum of 1280, a 4000x3000 image gives a ratio of 3.125 and a size of
        /// 1280x960. It does not check ShouldResize, so a smaller image is scaled up.
        /// </summary>
        public static ImageDimension GetDownsizedDimensions(int maxWidthOrHeight, int originalWidth, int originalHeight)
        {
            float ratio = originalWidth > originalHeight
                              ? (float)originalWidth / (float)maxWidthOrHeight
                              : (float)originalHeight / (float)maxWidthOrHeight;

            return new ImageDimension((int)(originalWidth / ratio),
                                      (int)(originalHeight / ratio));
        }
    }
}
