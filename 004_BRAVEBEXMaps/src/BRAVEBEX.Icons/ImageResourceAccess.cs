/*
 * Resolves an icon name to a PNG under the program's Icons folder, or draws a substitute marker
 * with SkiaSharp when no file exists, then wraps the bytes in a BitmapImage. The bytes are held in
 * memory and decoded on load, so no file handle stays open. Freezing makes the image usable from
 * threads other than the one that built it.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace BRAVEBEX.Icons
{
    public interface IImageResourceAccessor
    {
        /// <summary>The icon "Category.name" as an image, <paramref name="size"/> pixels wide (0 = its own size).</summary>
        BitmapImage SearchIconRequest(string iconName, int size = 0);
    }

    /// <summary>
    /// Icons are PNG files in Icons\&lt;Category&gt;\&lt;name&gt;.png beside the program.
    /// An icon without a file is drawn as a plain round marker, coloured by its name, so that whatever shows it still works.
    /// </summary>
    public class ImageResourceAccess : IImageResourceAccessor
    {
        public static ImageResourceAccess Instance { get; } = new();

        static readonly string IconDirectory = Path.Combine(AppContext.BaseDirectory, "Icons");

        public BitmapImage SearchIconRequest(string iconName, int size = 0)
        {
            // Only the first dot splits the name: "Nav.arrow.up" maps to Icons\Nav\arrow.up.png,
            // and a name without a dot maps to a file directly in Icons.
            int dot = iconName.IndexOf('.');
            string file = dot < 0 ? Path.Combine(IconDirectory, iconName + ".png")
                : Path.Combine(IconDirectory, iconName[..dot], iconName[(dot + 1)..] + ".png");
            // A missing file gives a drawn marker, 32 pixels wide when no size is requested.
            byte[] png = File.Exists(file) ? File.ReadAllBytes(file) : DrawMarker(iconName, size > 0 ? size : 32);

            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(png);
            if (size > 0)
            {
                // Decoding at this width scales the image, and the height follows the aspect
                // ratio.
                image.DecodePixelWidth = size;
            }
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }

        static byte[] DrawMarker(string iconName, int size)
        {
            // Overflow wraps in the default unchecked context, so the hash can be negative;
            // Math.Abs of hash % 360 keeps the hue within 0 to 359, e.g. "A" gives hash 65 and hue
            // 65.
            int hash = 0;
            foreach (char c in iconName)
            {
                hash = hash * 31 + c;
            }
            using var surface = SKSurface.Create(new SKImageInfo(size, size));
            using var fill = new SKPaint { Color = SKColor.FromHsv(Math.Abs(hash % 360), 80, 90), IsAntialias = true };
            using var outline = new SKPaint { Color = SKColors.White, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = Math.Max(1, size / 10f) };
            surface.Canvas.Clear(SKColors.Transparent);
            // The circle radius is 0.4 of the size: at 32 pixels, radius 12.8 and outline width
            // 3.2, leaving room for the stroke inside the bitmap.
            surface.Canvas.DrawCircle(size / 2f, size / 2f, size * 0.4f, fill);
            surface.Canvas.DrawCircle(size / 2f, size / 2f, size * 0.4f, outline);
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
    }
}
