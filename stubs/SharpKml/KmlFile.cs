// Small working replacement for SharpKml (SharpKml.Engine.KmlFile), written from BRAVEBEX.Maps' callers:
// reads and writes KML 2.2 documents for the elements in Dom.cs.
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Engine
{
	public sealed class KmlFile
	{
		private static readonly XNamespace Ns = "http://www.opengis.net/kml/2.2";
		private static readonly HashSet<string> GeometryNames = new() { "Point", "LineString", "LinearRing", "Polygon", "MultiGeometry", "Model", "Track", "MultiTrack" };

		private KmlFile(Element root)
		{
			Root = root;
		}

		public Element Root { get; }

		// Unless duplicates is true, two objects with the same id are refused.
		public static KmlFile Create(Element root, bool duplicates)
		{
			if (!duplicates)
				CheckUniqueIds(root);
			return new KmlFile(root);
		}

		// Reads a KML 2.2 document and closes the stream.
		public static KmlFile Load(Stream input)
		{
			XDocument document;
			using (input)
				document = XDocument.Load(input);
			if (document.Root?.Name != Ns + "kml")
				throw new InvalidOperationException("The root element is not <kml> in the KML 2.2 namespace.");
			return new KmlFile(new Kml { Feature = document.Root.Elements().Select(ReadFeature).FirstOrDefault(f => f != null) });
		}

		public void Save(Stream stream)
		{
			var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
			using var writer = XmlWriter.Create(stream, settings);
			// Writing any element other than Kml, Document, Folder, Placemark, Point, LineString,
			// LinearRing, Polygon or Style throws NotSupportedException in this stub, unlike
			// SharpKml, which can serialize every element of its DOM.
			new XDocument(Write(Root)).Save(writer);
		}

		private static void CheckUniqueIds(Element root)
		{
			var ids = new HashSet<string>();
			foreach (var obj in Objects(root))
			{
				if (obj.Id != null && !ids.Add(obj.Id))
					throw new InvalidOperationException($"Duplicate id '{obj.Id}' in the KML document.");
			}
		}

		private static IEnumerable<KmlObject> Objects(Element? element)
		{
			var children = element switch
			{
				Kml kml => new Element?[] { kml.Feature },
				Container container => container.Styles.Concat<Element?>(container.Features),
				Placemark placemark => placemark.Styles.Append<Element?>(placemark.Geometry),
				Polygon polygon => new Element?[] { polygon.OuterBoundary?.LinearRing },
				Style style => new Element?[] { style.Icon, style.Line, style.Polygon },
				_ => Enumerable.Empty<Element?>()
			};
			if (element is KmlObject obj)
				yield return obj;
			foreach (var child in children)
				foreach (var descendant in Objects(child))
					yield return descendant;
		}

		// Writing

		private static XElement Write(Element element) => element switch
		{
			Kml kml => new XElement(Ns + "kml", kml.Feature == null ? null : Write(kml.Feature)),
			Document document => WriteFeature("Document", document, document.Features.Select(Write)),
			Folder folder => WriteFeature("Folder", folder, folder.Features.Select(Write)),
			Placemark placemark => WriteFeature("Placemark", placemark, placemark.Geometry == null ? null : Write(placemark.Geometry)),
			Point point => WriteObject("Point", point, WriteAltitudeMode(point), Text("coordinates", point.Coordinate == null ? null : WriteVector(point.Coordinate))),
			LineString line => WriteObject("LineString", line, WriteAltitudeMode(line), WriteCoordinates(line.Coordinates)),
			LinearRing ring => WriteObject("LinearRing", ring, WriteAltitudeMode(ring), WriteCoordinates(ring.Coordinates)),
			Polygon polygon => WriteObject("Polygon", polygon, WriteAltitudeMode(polygon),
				polygon.OuterBoundary?.LinearRing == null ? null : new XElement(Ns + "outerBoundaryIs", Write(polygon.OuterBoundary.LinearRing))),
			Style style => WriteObject("Style", style,
				style.Icon == null ? null : WriteObject("IconStyle", style.Icon, WriteColor(style.Icon), Number("scale", style.Icon.Scale),
					style.Icon.Icon == null ? null : new XElement(Ns + "Icon", Text("href", style.Icon.Icon.Href.OriginalString))),
				style.Line == null ? null : WriteObject("LineStyle", style.Line, WriteColor(style.Line), Number("width", style.Line.Width)),
				style.Polygon == null ? null : WriteObject("PolyStyle", style.Polygon, WriteColor(style.Polygon),
					Text("outline", style.Polygon.Outline == null ? null : style.Polygon.Outline.Value ? "1" : "0"))),
			_ => throw new NotSupportedException($"Writing {element.GetType().Name} is not supported.")
		};

		private static XElement WriteObject(string name, KmlObject obj, params object?[] content) =>
			new XElement(Ns + name, obj.Id == null ? null : new XAttribute("id", obj.Id), content);

		private static XElement WriteFeature(string name, Feature feature, params object?[] content) =>
			WriteObject(name, feature, Text("name", feature.Name), Text("description", feature.Description?.Text),
				Text("styleUrl", feature.StyleUrl?.OriginalString), feature.Styles.Select(Write), content);

		private static XElement? Text(string name, string? value) => value == null ? null : new XElement(Ns + name, value);

		private static XElement? Number(string name, double? value) => value == null ? null : Text(name, XmlConvert.ToString(value.Value));

		private static XElement? WriteColor(ColorStyle style) => Text("color", style.Color?.ToString());

		private static XElement? WriteAltitudeMode(Geometry geometry)
		{
			var mode = geometry.AltitudeMode?.ToString();
			return mode == null ? null : Text("altitudeMode", char.ToLowerInvariant(mode[0]) + mode[1..]);
		}

		private static XElement? WriteCoordinates(CoordinateCollection? coordinates) =>
			coordinates == null ? null : Text("coordinates", string.Join(" ", coordinates.Select(WriteVector)));

		private static string WriteVector(Vector v) =>
			XmlConvert.ToString(v.Longitude) + "," + XmlConvert.ToString(v.Latitude) + (v.Altitude == null ? "" : "," + XmlConvert.ToString(v.Altitude.Value));

		// Reading

		private static Feature? ReadFeature(XElement x)
		{
			Feature feature;
			if (x.Name == Ns + "Document")
			{
				var document = new Document();
				AddFeatures(document, x);
				feature = document;
			}
			else if (x.Name == Ns + "Folder")
			{
				var folder = new Folder();
				AddFeatures(folder, x);
				feature = folder;
			}
			else if (x.Name == Ns + "Placemark")
			{
				var geometry = x.Elements().FirstOrDefault(e => GeometryNames.Contains(e.Name.LocalName));
				feature = new Placemark { Geometry = geometry == null ? null : ReadGeometry(geometry) };
			}
			else
			{
				// Feature elements other than Document, Folder and Placemark, such as
				// GroundOverlay or NetworkLink, give null here and are dropped from their
				// container, whereas SharpKml parses them into their own types.
				return null;
			}
			foreach (var style in x.Elements(Ns + "Style"))
				feature.AddStyle(ReadStyle(style));
			feature.Id = (string?)x.Attribute("id");
			feature.Name = (string?)x.Element(Ns + "name");
			var description = (string?)x.Element(Ns + "description");
			feature.Description = description == null ? null : new Description { Text = description };
			var styleUrl = (string?)x.Element(Ns + "styleUrl");
			feature.StyleUrl = styleUrl == null ? null : new Uri(styleUrl.Trim(), UriKind.RelativeOrAbsolute);
			return feature;
		}

		private static void AddFeatures(Container container, XElement x)
		{
			foreach (var child in x.Elements())
			{
				var feature = ReadFeature(child);
				if (feature != null)
					container.AddFeature(feature);
			}
		}

		private static Geometry ReadGeometry(XElement x)
		{
			Geometry geometry;
			if (x.Name == Ns + "Point")
				geometry = new Point { Coordinate = ReadCoordinates(x).FirstOrDefault() };
			else if (x.Name == Ns + "LineString")
				geometry = new LineString { Coordinates = ReadCoordinates(x) };
			else if (x.Name == Ns + "LinearRing")
				geometry = new LinearRing { Coordinates = ReadCoordinates(x) };
			else if (x.Name == Ns + "Polygon")
			{
				var ring = x.Element(Ns + "outerBoundaryIs")?.Element(Ns + "LinearRing");
				geometry = new Polygon { OuterBoundary = new OuterBoundary { LinearRing = ring == null ? null : (LinearRing)ReadGeometry(ring) } };
			}
			else
				return new UnknownGeometry();

			geometry.Id = (string?)x.Attribute("id");
			var mode = (string?)x.Element(Ns + "altitudeMode");
			if (mode != null && Enum.TryParse<AltitudeMode>(mode.Trim(), true, out var altitudeMode))
				geometry.AltitudeMode = altitudeMode;
			return geometry;
		}

		// "lon,lat[,alt]" tuples separated by white space.
		private static CoordinateCollection ReadCoordinates(XElement x)
		{
			var coordinates = new CoordinateCollection();
			var text = (string?)x.Element(Ns + "coordinates") ?? "";
			foreach (var tuple in text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = tuple.Split(',');
				var vector = new Vector { Longitude = ParseDouble(parts[0]), Latitude = ParseDouble(parts[1]) };
				if (parts.Length > 2)
					vector.Altitude = ParseDouble(parts[2]);
				coordinates.Add(vector);
			}
			return coordinates;
		}

		/// <summary>
		/// Only IconStyle, LineStyle and PolyStyle are read here; LabelStyle, BalloonStyle and
		/// ListStyle are ignored in this stub, although SharpKml parses them into the Style.
		/// </summary>
		private static Style ReadStyle(XElement x)
		{
			var style = new Style { Id = (string?)x.Attribute("id") };
			if (x.Element(Ns + "IconStyle") is { } icon)
			{
				var href = (string?)icon.Element(Ns + "Icon")?.Element(Ns + "href");
				style.Icon = new IconStyle { Scale = ReadNumber(icon, "scale"), Icon = href == null ? null : new IconStyle.IconLink(new Uri(href.Trim(), UriKind.RelativeOrAbsolute)) };
				ReadColorStyle(style.Icon, icon);
			}
			if (x.Element(Ns + "LineStyle") is { } line)
			{
				style.Line = new LineStyle { Width = ReadNumber(line, "width") };
				ReadColorStyle(style.Line, line);
			}
			if (x.Element(Ns + "PolyStyle") is { } poly)
			{
				var outline = ((string?)poly.Element(Ns + "outline"))?.Trim();
				style.Polygon = new PolygonStyle { Outline = outline == null ? null : outline == "1" || outline == "true" };
				ReadColorStyle(style.Polygon, poly);
			}
			return style;
		}

		private static void ReadColorStyle(ColorStyle style, XElement x)
		{
			style.Id = (string?)x.Attribute("id");
			var color = (string?)x.Element(Ns + "color");
			style.Color = color == null ? null : Color32.Parse(color);
		}

		private static double? ReadNumber(XElement x, string name)
		{
			var text = (string?)x.Element(Ns + name);
			return text == null ? null : ParseDouble(text);
		}

		private static double ParseDouble(string text) => double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
	}
}
