using System;
using SkiaSharp;

namespace BRAVEBEX.ImageUtilsNS
{
    public static class ImageUtils
    {
        /// <summary>Image from raw 32-bit BGRA pixels (premultiplied alpha, rows without padding); null if the buffer is too short.</summary>
        public static SKImage? ImageFromPixelDataBGRA(byte[] pixels, int width, int height)
        {
            if (width <= 0 || height <= 0 || pixels.Length < width * height * 4)
            {
                return null;
            }
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            return SKImage.FromPixelCopy(info, pixels, width * 4);
        }

        /// <summary>The image encoded as PNG, in base64.</summary>
        public static string ImageToBase64(SKImage image)
        {
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return Convert.ToBase64String(data.ToArray());
        }
    }
}
