/*
 * A plain settable bag of symbol drawing settings (colour, width, style, angle and an optional
 * outline) per geometry type, with no logic or change notification.
 */
using SkiaSharp;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    public class QSSymbolStyle
    {
        public QSGeometryType GeometryType { get; set; }
        public SKColor Color { get; set; }
        public double Width { get; set; }
        public SymbolStyle Style { get; set; }
        public bool IsOutlineDefined { get; set; }
        public double Angle { get; set; }
        public SKColor OutlineColor { get; set; }
        public double OutlineWith { get; set; }
    }
}
