using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.UI;

namespace Esri.ArcGISRuntime.UI
{
    /// <summary>
    /// Provides convenience extension methods to integrate RuntimeImage with popular value types.
    /// </summary>
    public static class RuntimeImageExtensions
    {
        /// <summary>
        /// Create a new RuntimeImage from an `ImageSource` object. Depending on the source image type
        /// the RuntimeImage will be created from remote URL, raw image bytes, or a WPF BitmapSource.
        /// </summary>
        /// <param name="image">The source image.</param>
        /// <returns>An equivalent RuntimeImage.</returns>
        /// <exception cref="NotSupportedException">Thrown when the image argument has an unsupported type.</exception>
        public static async Task<RuntimeImage?> ToRuntimeImageAsync(this System.Windows.Media.ImageSource image)
        {
            RuntimeCoreNet.GeneratedWrappers.CoreImage? coreImage = null;
            RuntimeCoreNet.GeneratedWrappers.CoreLoadableImage? loadableImage = null;
            switch (image)
            {
                // A BitmapImage with a URI is loaded from that URI rather than from its pixels.
                // OriginalString keeps relative URIs as written.
                case System.Windows.Media.Imaging.BitmapImage b when b.UriSource is not null:
                    loadableImage = new RuntimeCoreNet.GeneratedWrappers.CoreLoadableImage(b.UriSource.OriginalString);
                    break;
                // Any other bitmap, including a BitmapImage built from a stream, is re-encoded as
                // PNG bytes.
                case System.Windows.Media.Imaging.BitmapSource b:
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(b));
                    using (var ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        coreImage = new RuntimeCoreNet.GeneratedWrappers.CoreImage(ms.ToArray());
                    }
                    break;
                default:
                    // Non-bitmap sources such as DrawingImage are rejected.
                    throw new NotSupportedException(image.GetType().FullName);
            }

            if (coreImage is not null)
            {
                return RuntimeImage.CreateFromCore(coreImage, 96f);
            }
            if (loadableImage is not null)
            {
                // No DPI is passed for URI-based images.
                return RuntimeImage.CreateFromCore(loadableImage, null);
            }
            return null;
        }

        /// <summary>
        /// Creates a WPF ImageSource based on the RuntimeImage.
        /// </summary>
        /// <param name="image">RuntimeImage to use as the base of the image source.</param>
        /// <returns>A WPF ImageSource object to use with WPF components.</returns>
        [return: NotNullIfNotNull(nameof(image))]
        public static async Task<System.Windows.Media.ImageSource?> ToImageSourceAsync(this RuntimeImage? image)
        {
            if (image is null)
            {
                return null;
            }

            // CoreImage is read right after this, so the image must be loaded first.
            if (image.LoadStatus != LoadStatus.Loaded)
            {
                await image.LoadAsync();
            }

            var img = image.CoreImage;
            // The bitmap is allocated as Bgra32, so the buffer bytes are taken as 4 bytes per
            // pixel; for example, a 10x10 image takes 400 bytes.
            var wb = new System.Windows.Media.Imaging.WriteableBitmap(img.Width, img.Height, image.Dpi, image.Dpi, System.Windows.Media.PixelFormats.Bgra32, null);

            wb.LoadFromBytes(img.GetBuffer());
            return wb;
        }
    }
}
