// Small working replacement for GDAL's OSR bindings (OSGeo.OSR), written from BRAVEBEX.Maps' callers:
// spatial references as WKT1 text; only WGS84 (or a transformation between equal systems) is transformed.
namespace OSGeo.OSR
{
	public class SpatialReference : IDisposable
	{
		internal const string Wgs84Wkt = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]],AUTHORITY[\"EPSG\",\"6326\"]],"
			+ "PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.0174532925199433,AUTHORITY[\"EPSG\",\"9122\"]],"
			+ "AXIS[\"Latitude\",NORTH],AXIS[\"Longitude\",EAST],AUTHORITY[\"EPSG\",\"4326\"]]";

		public SpatialReference(string wkt)
		{
			Wkt = wkt ?? "";
		}

		internal string Wkt { get; private set; }

		// The name is the first quoted text of the WKT, e.g. "WGS 84".
		public string? GetName()
		{
			int start = Wkt.IndexOf('"');
			int end = start < 0 ? -1 : Wkt.IndexOf('"', start + 1);
			return end < 0 ? null : Wkt.Substring(start + 1, end - start - 1);
		}

		public int SetWellKnownGeogCS(string name)
		{
			if (name.Replace(" ", "").ToUpperInvariant() is not ("WGS84" or "EPSG:4326"))
				throw new NotSupportedException($"Only WGS84 is known, not '{name}'.");
			Wkt = Wgs84Wkt;
			return 0;
		}

		public void Dispose()
		{
		}
	}

	public class CoordinateTransformation : IDisposable
	{
		private readonly SpatialReference _source;
		private readonly SpatialReference _target;

		public CoordinateTransformation(SpatialReference src, SpatialReference dst)
		{
			_source = src;
			_target = dst;
		}

		public void TransformPoint(double[] argout, double x, double y, double z)
		{
			if (_source.Wkt != _target.Wkt)
				throw new NotSupportedException($"Transforming from {_source.GetName()} to {_target.GetName()} is not supported.");
			argout[0] = x;
			argout[1] = y;
			if (argout.Length > 2)
				argout[2] = z;
		}

		public void Dispose()
		{
		}
	}
}

// 004 imports this namespace but uses none of its types.
namespace OSGeo.OGR
{
	internal static class NamespaceMarker
	{
	}
}
