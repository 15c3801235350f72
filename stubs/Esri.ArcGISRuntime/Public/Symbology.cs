// Plain stand-in for the ArcGIS Runtime API (Esri.ArcGISRuntime.Symbology): symbols and renderers keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.Symbology
{
    public abstract partial class Symbol
    {
        public Symbol Clone() => (Symbol)MemberwiseClone();
    }

    public enum SimpleLineSymbolStyle { Solid, Dash, DashDot, DashDotDot, Dot, ShortDash }

    public partial class SimpleLineSymbol : Symbol
    {
        public SimpleLineSymbol() { }
        public SimpleLineSymbol(SimpleLineSymbolStyle style, Color color, double width) { Style = style; Color = color; Width = width; }
        public SimpleLineSymbolStyle Style { get; set; }
        public Color Color { get; set; }
        public double Width { get; set; }
    }

    public enum SimpleMarkerSymbolStyle { Circle, Cross, Diamond, Square, Triangle }

    public partial class SimpleMarkerSymbol : Symbol
    {
        public SimpleMarkerSymbol() { }
        public SimpleMarkerSymbol(SimpleMarkerSymbolStyle style, Color color, double size) { Style = style; Color = color; Size = size; }
        public SimpleMarkerSymbolStyle Style { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
        public double Angle { get; set; }
        public SimpleLineSymbol Outline { get; set; }
    }

    public enum SimpleFillSymbolStyle { Solid }

    public partial class SimpleFillSymbol : Symbol
    {
        public SimpleFillSymbolStyle Style { get; set; }
        public Color Color { get; set; }
        public SimpleLineSymbol Outline { get; set; }
    }

    public partial class PictureMarkerSymbol : Symbol
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Angle { get; set; }
        public double Opacity { get; set; } = 1;
        /// <summary>
        /// The stream is never read, so Width and Height stay 0, whereas the real method sizes the
        /// symbol from the image.
        /// </summary>
        public static Task<PictureMarkerSymbol> CreateAsync(Stream stream) => Task.FromResult(new PictureMarkerSymbol());
    }

    public enum SceneSymbolAnchorPosition { Center }

    public partial class ModelSceneSymbol : Symbol
    {
        public double Heading { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
        public Color Color { get; set; }
        public SceneSymbolAnchorPosition AnchorPosition { get; set; }
        /// <summary>
        /// The URI and scale are ignored and no model is loaded.
        /// </summary>
        public static Task<ModelSceneSymbol> CreateAsync(Uri uri, double scale) => Task.FromResult(new ModelSceneSymbol());
    }

    public enum HorizontalAlignment { Left, Center, Right }
    public enum FontWeight { Normal, Bold }

    public partial class TextSymbol : Symbol
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
        public Color OutlineColor { get; set; }
        public double OutlineWidth { get; set; }
        public Color HaloColor { get; set; }
        public double HaloWidth { get; set; }
        public Color BackgroundColor { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
        public FontWeight FontWeight { get; set; }
    }

    public abstract partial class Renderer
    {
        public virtual Symbol GetSymbol(GeoElement geoElement) => null;
    }

    public partial class SimpleRenderer : Renderer
    {
        public SimpleRenderer() { }
        public SimpleRenderer(Symbol symbol) { Symbol = symbol; }
        public Symbol Symbol { get; set; }
        public override Symbol GetSymbol(GeoElement geoElement) => Symbol;
    }

    public partial class UniqueValue
    {
        /// <summary>
        /// The description and label are dropped here, whereas the real class keeps them as
        /// Description and Label.
        /// </summary>
        public UniqueValue(string description, string label, Symbol symbol, object value) { Symbol = symbol; Values = new List<object> { value }; }
        public Symbol Symbol { get; }
        public IList<object> Values { get; }
    }

    public partial class UniqueValueRenderer : Renderer
    {
        public IList<string> FieldNames { get; } = new List<string>();
        public IList<UniqueValue> UniqueValues { get; } = new List<UniqueValue>();
        public Symbol DefaultSymbol { get; set; }
        public string DefaultLabel { get; set; }

        // The symbol of the first unique value whose values equal the element's values of FieldNames, in order.
        public override Symbol GetSymbol(GeoElement geoElement)
        {
            var values = FieldNames.Select(f => geoElement.Attributes.TryGetValue(f, out var v) ? v : null).ToList();
            return UniqueValues.FirstOrDefault(u => u.Values.Count == values.Count && u.Values.Zip(values, Equals).All(e => e))?.Symbol ?? DefaultSymbol;
        }
    }

    public partial class DictionarySymbolStyle
    {
        public static Task<DictionarySymbolStyle> CreateFromFileAsync(string path) => Task.FromResult(new DictionarySymbolStyle());
    }

    public partial class DictionaryRenderer : Renderer
    {
        /// <summary>
        /// The style is ignored and GetSymbol falls back to the base class, so every element gets a
        /// null symbol.
        /// </summary>
        public DictionaryRenderer(DictionarySymbolStyle dictionarySymbolStyle) { }
    }
}
