// Small working replacement for SharpKml (SharpKml.Dom), written from BRAVEBEX.Maps' callers: the KML 2.2 elements it builds and reads.
using System.Collections;
using SharpKml.Base;

namespace SharpKml.Dom
{
	public enum AltitudeMode
	{
		ClampToGround,
		RelativeToGround,
		Absolute
	}

	/// <summary>
	/// Holds nothing here, while SharpKml's Element also keeps the element's parent and children
	/// for serialisation.
	/// </summary>
	public abstract class Element
	{
	}

	public abstract class KmlObject : Element
	{
		public string? Id { get; set; }
	}

	public class Kml : Element
	{
		public Feature? Feature { get; set; }
	}

	public class Description
	{
		public string? Text { get; set; }
	}

	public abstract class Feature : KmlObject
	{
		private readonly List<StyleSelector> _styles = new();

		public IEnumerable<StyleSelector> Styles => _styles;

		public void AddStyle(StyleSelector style) => _styles.Add(style);

		public string? Name { get; set; }
		public Description? Description { get; set; }
		public Uri? StyleUrl { get; set; }
	}

	public abstract class Container : Feature
	{
		private readonly List<Feature> _features = new();

		public IEnumerable<Feature> Features => _features;

		/// <summary>
		/// A feature that already sits in another container is added here anyway, while SharpKml
		/// throws for a feature that already has a parent.
		/// </summary>
		public void AddFeature(Feature feature) => _features.Add(feature);
	}

	public class Document : Container
	{
	}

	public class Folder : Container
	{
	}

	public class Placemark : Feature
	{
		public Geometry? Geometry { get; set; }
	}

	public abstract class Geometry : KmlObject
	{
		public AltitudeMode? AltitudeMode { get; set; }
	}

	// A geometry kind this replacement does not model (MultiGeometry, Model, gx:Track...), kept so a reader can skip it.
	internal sealed class UnknownGeometry : Geometry
	{
	}

	public class Point : Geometry
	{
		public Vector? Coordinate { get; set; }
	}

	public class LineString : Geometry
	{
		public CoordinateCollection? Coordinates { get; set; }
	}

	public class LinearRing : Geometry
	{
		public CoordinateCollection? Coordinates { get; set; }
	}

	public class Polygon : Geometry
	{
		public OuterBoundary? OuterBoundary { get; set; }
	}

	public class OuterBoundary : Element
	{
		public LinearRing? LinearRing { get; set; }
	}

	public class CoordinateCollection : IEnumerable<Vector>
	{
		private readonly List<Vector> _points = new();

		public void Add(Vector point) => _points.Add(point);

		public IEnumerator<Vector> GetEnumerator() => _points.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class StyleSelector : KmlObject
	{
	}

	public class Style : StyleSelector
	{
		public IconStyle? Icon { get; set; }
		public LineStyle? Line { get; set; }
		public PolygonStyle? Polygon { get; set; }
	}

	public abstract class ColorStyle : KmlObject
	{
		public Color32? Color { get; set; }
	}

	public class IconStyle : ColorStyle
	{
		public IconLink? Icon { get; set; }
		public double? Scale { get; set; }

		public class IconLink : Element
		{
			public IconLink(Uri href)
			{
				Href = href;
			}

			public Uri Href { get; }
		}
	}

	public class LineStyle : ColorStyle
	{
		public double? Width { get; set; }
	}

	public class PolygonStyle : ColorStyle
	{
		public bool? Outline { get; set; }
	}
}

// 004 imports these namespaces but uses none of their types.
namespace SharpKml.Dom.GX
{
	internal static class NamespaceMarker
	{
	}
}

namespace SharpKml.Dom.Atom
{
	internal static class NamespaceMarker
	{
	}
}
