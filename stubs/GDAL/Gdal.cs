// Small working replacement for GDAL's bindings (OSGeo.GDAL), written from BRAVEBEX.Maps' callers:
// opens GeoTIFF rasters from a file or a /vsimem/ memory buffer with BitMiracle.LibTiff.NET and reads their
// size, bands, sample type, geotransform, WGS84 projection, statistics and pixels. Translating to GeoTIFF copies
// the source file as it is.
using System.Collections.Concurrent;
using System.Globalization;
using System.Xml.Linq;
using BitMiracle.LibTiff.Classic;
using OSGeo.OSR;

namespace OSGeo.GDAL
{
	/// <summary>
	/// Only read-only access exists here, while GDAL also offers GA_Update.
	/// </summary>
	public enum Access
	{
		GA_ReadOnly
	}

	public enum DataType
	{
		GDT_Unknown,
		GDT_Byte,
		GDT_Int8,
		GDT_UInt16,
		GDT_Int16,
		GDT_UInt32,
		GDT_Int32,
		GDT_Float32,
		GDT_Float64
	}

	public class GDALTranslateOptions
	{
		public GDALTranslateOptions(string[] options)
		{
			Options = options;
		}

		internal string[] Options { get; }
	}

	public class Driver
	{
	}

	public static class Gdal
	{
		private static readonly ConcurrentDictionary<string, byte[]> MemoryFiles = new();

		private static Tiff.TiffExtendProc? _parentExtender;

		static Gdal()
		{
			Tiff.SetErrorHandler(new TiffErrors());
			_parentExtender = Tiff.SetTagExtender(AddGeoTiffTags);
		}

		// Tells LibTiff the types of the GeoTIFF and GDAL tags, so they are read as such.
		private static void AddGeoTiffTags(Tiff tiff)
		{
			tiff.MergeFieldInfo(new[]
			{
				new TiffFieldInfo(TiffTag.GEOTIFF_MODELPIXELSCALETAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelPixelScale"),
				new TiffFieldInfo(TiffTag.GEOTIFF_MODELTIEPOINTTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelTiepoint"),
				new TiffFieldInfo(TiffTag.GEOTIFF_MODELTRANSFORMATIONTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelTransformation"),
				new TiffFieldInfo(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, -1, -1, TiffType.SHORT, FieldBit.Custom, true, true, "GeoKeyDirectory"),
				new TiffFieldInfo(TiffTag.GEOTIFF_GEODOUBLEPARAMSTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "GeoDoubleParams"),
				new TiffFieldInfo(TiffTag.GEOTIFF_GEOASCIIPARAMSTAG, -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, "GeoAsciiParams"),
				new TiffFieldInfo(Band.GdalMetadataTag, -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, "GDALMetadata"),
			}, 7);
			_parentExtender?.Invoke(tiff);
		}

		public delegate int GDALProgressFuncDelegate(double complete, IntPtr message, IntPtr data);

		// Makes the bytes readable under the given /vsimem/ path.
		public static void FileFromMemBuffer(string utf8_path, byte[] bytes)
		{
			MemoryFiles[utf8_path] = bytes;
		}

		// Frees a /vsimem/ file; a dataset already opened from it keeps the bytes it was opened with.
		public static int Unlink(string utf8_path)
		{
			return MemoryFiles.TryRemove(utf8_path, out _) ? 0 : -1;
		}

		/// <summary>
		/// Only TIFF files open here, while GDAL also opens the many other raster formats it has
		/// drivers for.
		/// </summary>
		public static Dataset Open(string utf8_path, Access eAccess)
		{
			byte[]? bytes;
			if (utf8_path.StartsWith("/vsimem/", StringComparison.Ordinal))
			{
				if (!MemoryFiles.TryGetValue(utf8_path, out bytes))
					throw new ApplicationException($"{utf8_path}: no such file in memory.");
			}
			else
			{
				if (!File.Exists(utf8_path))
					throw new ApplicationException($"{utf8_path}: no such file.");
				bytes = File.ReadAllBytes(utf8_path);
			}
			return new Dataset(utf8_path, bytes);
		}

		// Only GeoTIFF output is supported; as the sources opened here are GeoTIFF already, the file is copied.
		public static Dataset wrapper_GDALTranslate(string dest, Dataset src, GDALTranslateOptions options, GDALProgressFuncDelegate callback, string callback_data)
		{
			int format = Array.IndexOf(options.Options, "-of");
			if (format >= 0 && !string.Equals(options.Options.ElementAtOrDefault(format + 1), "GTiff", StringComparison.OrdinalIgnoreCase))
				throw new NotSupportedException("Only GeoTIFF output (-of GTiff) is supported.");
			// Every other option is ignored, unlike GDAL, which applies options such as -srcwin,
			// -outsize or -b.
			File.WriteAllBytes(dest, src.Bytes);
			// The callback is called once, at completion, whereas GDAL reports progress while it
			// works.
			callback?.Invoke(1.0, IntPtr.Zero, IntPtr.Zero);
			return new Dataset(dest, src.Bytes);
		}

		private sealed class TiffErrors : TiffErrorHandler
		{
			[ThreadStatic] internal static string? Last;

			public override void ErrorHandler(Tiff tif, string method, string format, params object[] args) => Last = string.Format(CultureInfo.InvariantCulture, format, args);

			public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
			{
			}
		}

		internal static string? LastTiffError => TiffErrors.Last;
	}

	public class Dataset : IDisposable
	{
		private readonly double[] _geoTransform = { 0, 1, 0, 0, 0, 1 };
		private readonly string _projection = "";

		internal Dataset(string path, byte[] bytes)
		{
			Bytes = bytes;
			Tiff = Tiff.ClientOpen(path, "r", new MemoryStream(bytes, false), new TiffStream())
				?? throw new ApplicationException($"{path}: not a TIFF file ({Gdal.LastTiffError}).");
			RasterXSize = Tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			RasterYSize = Tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			RasterCount = Tiff.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();

			var keys = ReadGeoKeys();
			var transformation = Doubles(TiffTag.GEOTIFF_MODELTRANSFORMATIONTAG);
			var tiepoint = Doubles(TiffTag.GEOTIFF_MODELTIEPOINTTAG);
			var scale = Doubles(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
			if (transformation?.Length >= 16)
				_geoTransform = new[] { transformation[3], transformation[0], transformation[1], transformation[7], transformation[4], transformation[5] };
			else if (tiepoint?.Length >= 6 && scale?.Length >= 2)
				_geoTransform = new[] { tiepoint[3] - tiepoint[0] * scale[0], scale[0], 0, tiepoint[4] + tiepoint[1] * scale[1], 0, -scale[1] };
			if (keys.GetValueOrDefault(1025) == 2)
			{
				// RasterPixelIsPoint: the geo keys name pixel centres, the geotransform pixel corners.
				_geoTransform[0] -= (_geoTransform[1] + _geoTransform[2]) / 2;
				_geoTransform[3] -= (_geoTransform[4] + _geoTransform[5]) / 2;
			}
			// Model type 2 = geographic; 4326 = WGS 84, or a user-defined one (32767) on the WGS 84 datum (6326).
			if (keys.GetValueOrDefault(1024) == 2 && (keys.GetValueOrDefault(2048) == 4326 || keys.GetValueOrDefault(2048) == 32767 && keys.GetValueOrDefault(2050) == 6326))
				_projection = SpatialReference.Wgs84Wkt;
		}

		internal byte[] Bytes { get; }
		internal Tiff Tiff { get; }

		public int RasterXSize { get; }
		public int RasterYSize { get; }
		public int RasterCount { get; }

		/// <summary>
		/// The driver carries nothing, unlike GDAL's, which names its format.
		/// </summary>
		public Driver GetDriver() => new Driver();

		public Band GetRasterBand(int nBand)
		{
			if (nBand < 1 || nBand > RasterCount)
				throw new ArgumentOutOfRangeException(nameof(nBand));
			return new Band(this, nBand);
		}

		public SpatialReference? GetSpatialRef() => _projection.Length == 0 ? null : new SpatialReference(_projection);

		/// <summary>
		/// Empty for every CRS but WGS 84 geographic, where GDAL gives the WKT of whichever CRS the
		/// file declares.
		/// </summary>
		public string GetProjection() => _projection;

		public string GetProjectionRef() => _projection;

		public void GetGeoTransform(double[] argout) => Array.Copy(_geoTransform, argout, 6);

		public void Dispose() => Tiff.Dispose();

		private double[]? Doubles(TiffTag tag) => Last(Tiff.GetField(tag))?.ToDoubleArray();

		// The last value of a tag holds its data (a counted array comes as count, data).
		internal static FieldValue? Last(FieldValue[]? values) => values == null || values.Length == 0 ? null : values[^1];

		// GeoKeyDirectory: a header of 4 shorts, then per key: id, location, count, value (location 0 = value is inline).
		private Dictionary<int, int> ReadGeoKeys()
		{
			var keys = new Dictionary<int, int>();
			var directory = Last(Tiff.GetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG))?.ToUShortArray();
			for (int i = 4; directory != null && i + 3 < directory.Length; i += 4)
			{
				if (directory[i + 1] == 0)
					keys[directory[i]] = directory[i + 3];
			}
			return keys;
		}
	}

	public class Band : IDisposable
	{
		internal const TiffTag GdalMetadataTag = (TiffTag)42112;
		private readonly Dataset _dataset;
		private readonly int _band;
		private readonly bool _separatePlanes;
		private readonly int _sampleBytes;
		private byte[] _chunk = Array.Empty<byte>();
		private int _chunkIndex = -1;

		internal Band(Dataset dataset, int band)
		{
			_dataset = dataset;
			_band = band;
			var tiff = dataset.Tiff;
			int bits = tiff.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
			var format = (SampleFormat)tiff.GetFieldDefaulted(TiffTag.SAMPLEFORMAT)[0].ToInt();
			_separatePlanes = (PlanarConfig)tiff.GetFieldDefaulted(TiffTag.PLANARCONFIG)[0].ToInt() == PlanarConfig.SEPARATE;
			_sampleBytes = bits / 8;
			// Other layouts, such as 1- or 4-bit or complex samples, throw here, while GDAL opens
			// them.
			DataType = (bits, format) switch
			{
				(8, SampleFormat.INT) => DataType.GDT_Int8,
				(8, _) => DataType.GDT_Byte,
				(16, SampleFormat.INT) => DataType.GDT_Int16,
				(16, SampleFormat.UINT) => DataType.GDT_UInt16,
				(32, SampleFormat.INT) => DataType.GDT_Int32,
				(32, SampleFormat.UINT) => DataType.GDT_UInt32,
				(32, SampleFormat.IEEEFP) => DataType.GDT_Float32,
				(64, SampleFormat.IEEEFP) => DataType.GDT_Float64,
				_ => throw new NotSupportedException($"{bits}-bit samples of format {format} are not supported.")
			};
		}

		public DataType DataType { get; }

		// From GDAL's own metadata tag, when the file carries statistics; otherwise hasval is 0.
		public void GetMinimum(out double val, out int hasval) => Statistic("STATISTICS_MINIMUM", out val, out hasval);

		public void GetMaximum(out double val, out int hasval) => Statistic("STATISTICS_MAXIMUM", out val, out hasval);

		// Reads the window into the buffer, resampled to buf_xSize x buf_ySize by nearest pixel, row after row
		// (the buffer is taken as packed whatever pixelSpace and lineSpace say).
		public void ReadRaster(int xOff, int yOff, int xSize, int ySize, float[] buffer, int buf_xSize, int buf_ySize, int pixelSpace, int lineSpace)
		{
			if (xOff < 0 || yOff < 0 || xSize < 1 || ySize < 1 || xOff + xSize > _dataset.RasterXSize || yOff + ySize > _dataset.RasterYSize)
				throw new ApplicationException($"Access window {xOff},{yOff} {xSize}x{ySize} is outside the {_dataset.RasterXSize}x{_dataset.RasterYSize} raster.");
			for (int row = 0; row < buf_ySize; row++)
				for (int col = 0; col < buf_xSize; col++)
					buffer[row * buf_xSize + col] = Sample(xOff + col * xSize / buf_xSize, yOff + row * ySize / buf_ySize);
		}

		public void Dispose()
		{
		}

		private float Sample(int x, int y)
		{
			var tiff = _dataset.Tiff;
			short plane = (short)(_separatePlanes ? _band - 1 : 0);
			int pixelBytes = _separatePlanes ? _sampleBytes : _sampleBytes * _dataset.RasterCount;
			int chunk, offset, size;
			if (tiff.IsTiled())
			{
				int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
				int tileLength = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
				chunk = tiff.ComputeTile(x, y, 0, plane);
				offset = y % tileLength * tiff.TileRowSize() + x % tileWidth * pixelBytes;
				size = tiff.TileSize();
			}
			else
			{
				long rowsPerStrip = Math.Min(tiff.GetFieldDefaulted(TiffTag.ROWSPERSTRIP)[0].ToUInt(), (uint)_dataset.RasterYSize);
				chunk = tiff.ComputeStrip(y, plane);
				offset = (int)(y % rowsPerStrip) * tiff.ScanlineSize() + x * pixelBytes;
				size = tiff.StripSize();
			}
			if (!_separatePlanes)
				offset += (_band - 1) * _sampleBytes;
			if (chunk != _chunkIndex)
			{
				_chunk = new byte[size];
				int read = tiff.IsTiled() ? tiff.ReadEncodedTile(chunk, _chunk, 0, -1) : tiff.ReadEncodedStrip(chunk, _chunk, 0, -1);
				if (read < 0)
					throw new ApplicationException($"Reading block {chunk} failed ({Gdal.LastTiffError}).");
				_chunkIndex = chunk;
			}
			return DataType switch
			{
				DataType.GDT_Byte => _chunk[offset],
				DataType.GDT_Int8 => (sbyte)_chunk[offset],
				DataType.GDT_Int16 => BitConverter.ToInt16(_chunk, offset),
				DataType.GDT_UInt16 => BitConverter.ToUInt16(_chunk, offset),
				DataType.GDT_Int32 => BitConverter.ToInt32(_chunk, offset),
				DataType.GDT_UInt32 => BitConverter.ToUInt32(_chunk, offset),
				DataType.GDT_Float32 => BitConverter.ToSingle(_chunk, offset),
				_ => (float)BitConverter.ToDouble(_chunk, offset)
			};
		}

		// <GDALMetadata><Item name="STATISTICS_MINIMUM" sample="0">...</Item></GDALMetadata>
		private void Statistic(string name, out double val, out int hasval)
		{
			val = 0;
			hasval = 0;
			var xml = Dataset.Last(_dataset.Tiff.GetField(GdalMetadataTag))?.ToString();
			if (string.IsNullOrEmpty(xml))
				return;
			var item = XElement.Parse(xml.TrimEnd('\0')).Elements("Item")
				.FirstOrDefault(i => (string?)i.Attribute("name") == name && (string?)i.Attribute("sample") == (_band - 1).ToString(CultureInfo.InvariantCulture));
			if (item != null && double.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
				hasval = 1;
		}
	}
}
