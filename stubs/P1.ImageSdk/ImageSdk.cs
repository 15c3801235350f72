// Stand-in for Phase One's Image SDK (P1.ImageSdk; proprietary, native, not served): only the members iiq2jpg calls.
// Raw decoding can't be had: RawImage reads the file's bytes, ConvertConfig.ApplyTo lays them out as an 8-bit grey
// bitmap, and WriteAsJpeg encodes that with SkiaSharp's JPEG encoder at JpegConfig.quality.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using SkiaSharp;

namespace P1.ImageSdk;

public static class Sdk
{
    // Nothing to set up without the native SDK.
    public static void SetSensorProfilesLocation(string path) { }

    public static void SetThreadPoolThreadCount(uint count) { }
}

public class SdkException(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}

public interface IBitmapImage { }

internal sealed class GreyBitmap(SKBitmap bitmap) : IBitmapImage
{
    public SKBitmap Bitmap { get; } = bitmap;
}

public enum DistortionParamType { XMP }

public class CommonConfig
{
    public DistortionParamType includeDistortionParameters;
    public bool includeMetricCalibration;
    public double overWriteOutputFocalLength;
}

public class JpegConfig
{
    public int quality;
    public CommonConfig commonConfig = new();
}

public class RawImage
{
    internal byte[] Data { get; }

    public RawImage(string path)
    {
        try { Data = File.ReadAllBytes(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { throw new SdkException(1, "Cannot read " + path + ": " + e.Message); }
    }

    public bool WriteAsJpeg(string destPath, IBitmapImage bitmap, JpegConfig config)
    {
        using SKData? jpeg = ((GreyBitmap)bitmap).Bitmap.Encode(SKEncodedImageFormat.Jpeg, config.quality);
        if (jpeg == null) return false;
        try { File.WriteAllBytes(destPath, jpeg.ToArray()); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return false; }
        return true;
    }
}

public class ConvertConfig
{
    public static ConvertConfig? Deserialize(string recipeJson)
    {
        try
        {
            using JsonDocument doc = JsonDocument.Parse(recipeJson);
            return doc.RootElement.ValueKind == JsonValueKind.Object ? new ConvertConfig() : null;
        }
        catch (JsonException) { return null; }
    }

    // The raw file's bytes, row by row, in the smallest square that holds them; null for an empty file.
    public IBitmapImage ApplyTo(RawImage img)
    {
        if (img.Data.Length == 0) return null!;
        int width = (int)Math.Ceiling(Math.Sqrt(img.Data.Length));
        int height = (img.Data.Length + width - 1) / width;
        var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Gray8, SKAlphaType.Opaque));
        bitmap.Erase(SKColors.Black);
        for (int y = 0; y < height; y++)
        {
            int n = Math.Min(width, img.Data.Length - y * width);
            Marshal.Copy(img.Data, y * width, bitmap.GetPixels() + y * bitmap.RowBytes, n);
        }
        return new GreyBitmap(bitmap);
    }
}
