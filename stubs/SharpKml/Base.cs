// Small working replacement for SharpKml (SharpKml.Base), written from BRAVEBEX.Maps' callers: a KML coordinate and colour.
using System.Globalization;

namespace SharpKml.Base
{
	public class Vector
	{
		public Vector()
		{
		}

		public Vector(double latitude, double longitude, double altitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double? Altitude { get; set; }
	}

	// A KML colour, written as aabbggrr hex.
	public readonly struct Color32
	{
		public Color32(byte alpha, byte blue, byte green, byte red)
		{
			Alpha = alpha;
			Blue = blue;
			Green = green;
			Red = red;
		}

		public byte Alpha { get; }
		public byte Blue { get; }
		public byte Green { get; }
		public byte Red { get; }

		public override string ToString() => $"{Alpha:x2}{Blue:x2}{Green:x2}{Red:x2}";

		internal static Color32 Parse(string text)
		{
			uint v = uint.Parse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
		}
	}
}
