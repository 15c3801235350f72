/*
 * Opens raster elevation files through GDAL and answers point-elevation and coverage queries
 * against them. CreateDataset returns a GDALFileContext holding the opened dataset, its first
 * band, a coordinate transformation into the file's own projection and the six geotransform
 * coefficients. The query methods take that context back and cast it to GDALFileContext. Failures
 * while opening never leave CreateDataset as exceptions: they leave Dataset null and store the
 * message, readable through GetLastError. The GDAL calls in CreateDataset, GetMinMaxElevation and
 * GetElevationGDAL run under one lock object shared by all contexts of a provider instance.
 */
using log4net;
using OSGeo.GDAL;
using OSGeo.OGR;
using OSGeo.OSR;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Options;
using System;
using System.IO;
using System.IO.Abstractions;

namespace BRAVEBEX.Maps.Elevation.DataProviders.GDAL
{
	/// <summary>
	/// Thrown inside CreateDataset for files that fail its validation; it is caught there like any
	/// other exception, and only its message survives in the context.
	/// </summary>
	public class GDALException : Exception
	{
		public GDALException(string msg) : base(msg)
		{
		}
	}

	/// <summary>
	/// Per-file state produced by CreateDataset and consumed by the provider's query methods; when
	/// opening failed, Dataset is null and GetLastError holds the reason.
	/// </summary>
	public class GDALFileContext : IGDALFileContext
	{
		private string _lastError;

		public string FilePath { get; set; }
		public Dataset Dataset { get; set; }
		public Band Band { get; set; }
		public CoordinateTransformation CoordinateTransformation { get; set; }
		/// <summary>
		/// Affine geotransform of the dataset: [0] and [3] locate the top-left corner, [1] and [5]
		/// are the pixel width and height, and [2] and [4] are rotation terms. It is filled by
		/// CreateDataset.
		/// </summary>
		public double[] transform = new double[6];

		public string GetLastError()
		{
			return _lastError;
		}

		public void SetLastError(string lastError)
		{
			_lastError = lastError;
		}
	}

	public class GDALDataProvider : QSINotifyPropertyChanged, IGDALDataProvider
	{
		private static ILog log = LogManager.GetLogger(typeof(GDALDataProvider));
		private readonly GDALOptions _gdalOptions;
		private readonly IFileSystem _fileSystem;
		private readonly object _gDalElevationSourceLock = new object();

		public GDALDataProvider(GDALOptions gdalOptions, IFileSystem fileSystem)
		{
			_gdalOptions = gdalOptions;
			_fileSystem = fileSystem;
			// GDAL is configured during construction, before any dataset can be opened.
			ConfigureGDAL();
		}

		private void ConfigureGDAL()
		{
			// A configuration failure is only logged, so construction still succeeds and later
			// GDAL calls run with whatever configuration is in place.
			try
			{				
				CustomGdalConfiguration.ConfigureGdal();
			}
			catch(Exception ex)
			{
				log.Error("Configuring GDAL failed: ", ex);
			}
		}

		public IGDALFileContext CreateDataset(string filePath, bool useAsElevation, bool useVirtualFileSystem)
		{
			var context = new GDALFileContext();			

			try
			{
				lock(_gDalElevationSourceLock)
				{
					// The file is read through the injected file system and registered as an
					// in-memory GDAL file under the /vsimem/ prefix, so a file that exists only in
					// that abstraction can still be opened.
					if(useVirtualFileSystem)
					{
						var bytes = _fileSystem.File.ReadAllBytes(filePath);
						var memoryFilePath = "/vsimem/" + filePath;
						Gdal.FileFromMemBuffer(memoryFilePath, bytes);
						context.Dataset = Gdal.Open(memoryFilePath, Access.GA_ReadOnly);
						// The in-memory name is unlinked as soon as the dataset is opened, so it
						// does not stay registered.
						Gdal.Unlink(memoryFilePath);
					}
					else
					{
						context.Dataset = Gdal.Open(filePath, Access.GA_ReadOnly);
					}

					// Gdal.Open can return null instead of throwing; both checks turn that into an
					// exception, so the catch below records the reason.
					if(context.Dataset == null)
						throw new Exception("Can't open " + filePath);

					if(context.Dataset.GetDriver() == null)
						throw new Exception("Can't get driver.");
												
					context.Band = context.Dataset.GetRasterBand(1);
					var bandCount = context.Dataset.RasterCount;
					var dataType = context.Band.DataType;
					// Only files loaded through the in-memory path are validated here: more than
					// one band, or 8-bit byte data, rejects the file as elevation data.
					if(useVirtualFileSystem)
					{
						if(bandCount > 1 || dataType == DataType.GDT_Byte)
						{
							throw new GDALException(Language.GeoTIFFInvalidForElevation);
						}
					}

					var srs = context.Dataset.GetSpatialRef();
					if (srs != null)
					{
						var name = srs.GetName();
					}

					var towkt = context.Dataset.GetProjection();
					// The projection text must begin with a WGS 84 geographic coordinate system,
					// again checked only for in-memory files.
					if (useVirtualFileSystem && !towkt.StartsWith("GEOGCS[\"WGS 84\""))
					{
						throw new GDALException(Language.GeoTiffExpectedCoordinateSystem_Error);
					}

					// The transformation maps from a copy of the file's reference whose geographic
					// system is set to WGS84 into the file's own reference; GetElevationGDAL uses
					// this direction to turn longitude and latitude into file coordinates.
					var target = new SpatialReference(context.Dataset.GetProjectionRef());
					target.SetWellKnownGeogCS ("WGS84");                   

					var source = new SpatialReference(towkt);
					context.CoordinateTransformation = new CoordinateTransformation(target, source);

					context.Dataset.GetGeoTransform(context.transform);
				}
			}
			catch (Exception e)
			{
				// Any failure disposes a partly opened dataset and clears it, so callers see
				// Dataset null together with the error message; fields set before the failure,
				// such as Band, keep their values.
				context.Dataset?.Dispose();
				context.Dataset = null;
				context.SetLastError(e.Message);
			}

			return context;
		}
		
		// Taken from http://stackoverflow.com/questions/20771643/extracting-geo-information-from-srtm-hgt-file
		double[] GDALInfoGetPosition(IGDALFileContext _context, double x, double y)
		{
			// Applies the affine geotransform to a pixel position; for example, coefficients [10,
			// 0.5, 0, 50, 0, -0.5] with x = 2 and y = 4 yield (10 + 1, 50 - 2) = (11, 48).
			GDALFileContext context = (GDALFileContext)_context;
			double[] pos = new double[2];
			
			double[] m_adfGeoTransform = new double[6];

			context.Dataset.GetGeoTransform (m_adfGeoTransform);

			var dfGeoX = m_adfGeoTransform [0] + m_adfGeoTransform [1] * x + m_adfGeoTransform [2] * y;
			var dfGeoY = m_adfGeoTransform [3] + m_adfGeoTransform [4] * x + m_adfGeoTransform [5] * y;

			pos [0] = dfGeoX;
			pos [1] = dfGeoY;

			return pos;
		}

		public (double min, double max) GetMinMaxElevation(IGDALFileContext _context)
		{
			GDALFileContext context = (GDALFileContext)_context;
			// The options supply the fallback range; the band's stored minimum and maximum replace
			// it only when GDAL reports both as present.
			double min = _gdalOptions.MinElevation;
			double max = _gdalOptions.MaxElevation;

			lock(_gDalElevationSourceLock)
			{
				double minElv = _gdalOptions.MinElevation;
				int min_had = 0;
				context.Band.GetMinimum(out minElv, out min_had);
				double maxElv = _gdalOptions.MaxElevation;
				int max_had = 0;
				context.Band.GetMaximum(out maxElv, out max_had);
				if(min_had != 0 && max_had != 0)
				{
					min = minElv;
					max = maxElv;
				}
			}
			return (min:min, max:max);
		}

		public (float elevation, bool isError) GetElevationGDAL(IGDALFileContext _context , double lat, double lon)
		{
			GDALFileContext context = (GDALFileContext)_context;
			// A context whose opening failed before the transformation was built reports an error,
			// with elevation 0.
			if (context.CoordinateTransformation == null)
			{
				return (0, true);
			}

			double[] transformed = new double[2];
			lock(_gDalElevationSourceLock)
			{
				// Longitude is passed first as x; the result is in the file's projection.
				context.CoordinateTransformation.TransformPoint(transformed, lon, lat, 0);
			}
						
			// Inverts the geotransform without its rotation terms and truncates to whole pixels;
			// for example, x = 11.3 with origin 10 and pixel width 0.5 gives 1.3 / 0.5 = 2.6, so
			// pixel 2.
			var pixel = (int)((transformed[0] - context.transform[0]) / context.transform[1]);
			var line = (int)((transformed[1] - context.transform[3]) / context.transform[5]);
						
			var isError = false;
			float elevation = 0f;
			// Points outside the raster give an error without any read.
			if ((pixel >= 0) && (pixel < context.Dataset.RasterXSize) && (line >= 0) && (line < context.Dataset.RasterYSize))
			{              
				float[] value = new float[2];
				lock(_gDalElevationSourceLock)
				{
					// Reads a single pixel as a float into the first element of the buffer.
					context.Band.ReadRaster(pixel, line, 1, 1, value, 1, 1, 2, 1);
				}

				// Both bounds are exclusive, so a value equal to MinElevation or MaxElevation
				// counts as an error, and the elevation stays 0.
				if (value[0] < _gdalOptions.MaxElevation && value[0] > _gdalOptions.MinElevation)
				{
					elevation = value[0];
				}
				else
				{
					isError = true;
				}
			}
			else
			{
				isError = true;
			}
			return (elevation, isError);
		}			

		struct GeoExtents
		{
			public double minLat;
			public double minLon;
			public double maxLat;
			public double maxLon;
		}

		/// <summary>
		/// The extents come from two corners: pixel (0, RasterYSize) is the bottom-left and
		/// (RasterXSize, 0) the top-right. These give the minimum and maximum when the pixel width
		/// is positive and the pixel height negative.
		/// </summary>
		GeoExtents GetRasterGeoExtents(IGDALFileContext _context)
		{
			GDALFileContext context = (GDALFileContext)_context;
			GeoExtents ext;

			ext.minLon = GDALInfoGetPosition(context, 0, context.Dataset.RasterYSize)[0];
			ext.minLat = GDALInfoGetPosition(context, 0, context.Dataset.RasterYSize)[1];
			ext.maxLon = GDALInfoGetPosition(context, context.Dataset.RasterXSize, 0)[0];
			ext.maxLat = GDALInfoGetPosition(context, context.Dataset.RasterXSize, 0)[1];

			return ext;
		}

		public bool ContainsBox(IGDALFileContext _context, double lonLeft, double lonRight, double latBottom, double latTop)
		{
			GeoExtents ext = GetRasterGeoExtents(_context);

			// The box counts as contained only if all four edges lie inside the extents,
			// boundaries included.
			if (ext.minLon <= lonLeft && lonLeft <= ext.maxLon && ext.minLon <= lonRight && lonRight <= ext.maxLon &&
				ext.minLat <= latTop && latTop <= ext.maxLat && ext.minLat <= latBottom && latBottom <= ext.maxLat)
				return true;
			else
				return false;
		}

		public bool IntersectsBox(IGDALFileContext _context, double lonLeft, double lonRight, double latBottom, double latTop)
		{
			GeoExtents ext = GetRasterGeoExtents(_context);

			// The boxes count as disjoint only when the box lies wholly beyond one side; a box
			// that merely touches an edge counts as intersecting.
			if (lonLeft > ext.maxLon || lonRight < ext.minLon || latTop < ext.minLat || latBottom > ext.maxLat)
				return false;

			return true;
		}

		public bool ContainsPoint(IGDALFileContext _context, double lat, double lon)
		{
			GeoExtents ext = GetRasterGeoExtents(_context);
			if (ext.minLon <= lon && lon <= ext.maxLon && ext.minLat <= lat && lat <= ext.maxLat)
				return true;
			else
				return false;
		}

		/// <summary>
		/// A progress callback that always returns 1, which tells GDAL to continue, so the
		/// translation is never cancelled.
		/// </summary>
		private int GDALProgressFuncDelegate(double Complete, IntPtr Message, IntPtr Data)
		{
			return 1;
		}

		public void CreateGeoTifFile(string srcFilePath1, string srcFilePath2, string dstFilePath)
		{
			using Dataset ds1 = Gdal.Open(srcFilePath1, Access.GA_ReadOnly);

			GDALTranslateOptions options = new GDALTranslateOptions(new string[] { "-of", "GTiff" });

			// Copies the first source into a GeoTIFF at dstFilePath; the returned dataset is
			// disposed at once, which closes the written file.
			Gdal.wrapper_GDALTranslate(dstFilePath, ds1, options, GDALProgressFuncDelegate, "").Dispose();			
		}
	}
}
