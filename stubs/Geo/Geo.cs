// Small working replacement for the Geo geometry library (Geo, Geo.Geometries), written from BRAVEBEX.Maps' callers.
namespace Geo
{
	// A record, so two coordinates with the same latitude and longitude are equal (also with ==).
	public record Coordinate(double Latitude, double Longitude);

	public class Envelope
	{
		public Envelope(double minLat, double minLon, double maxLat, double maxLon)
		{
			MinLat = minLat;
			MinLon = minLon;
			MaxLat = maxLat;
			MaxLon = maxLon;
		}

		public double MinLat { get; }
		public double MinLon { get; }
		public double MaxLat { get; }
		public double MaxLon { get; }
	}
}

namespace Geo.Geometries
{
	public class LinearRing
	{
		public LinearRing(IEnumerable<Coordinate> coordinates)
		{
			Coordinates = coordinates.ToList();
		}

		public IReadOnlyList<Coordinate> Coordinates { get; }
	}

	public class Polygon
	{
		public Polygon(LinearRing shell)
		{
			Shell = shell;
		}

		public LinearRing Shell { get; }
	}
}
