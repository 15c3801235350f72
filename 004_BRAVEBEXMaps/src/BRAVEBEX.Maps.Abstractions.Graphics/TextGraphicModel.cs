/*
 * Describes a text label with its colours, font, alignment and screen offsets. None of these
 * properties raises an event, so only the inherited geometry, visibility and selection changes are
 * announced.
 */
using SkiaSharp;

namespace BRAVEBEX.Maps.Abstractions.Graphics
{
    public class TextGraphicModel : QSGraphicModel
    {
        public string Text { get; set; } = "";
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor BackgroundColor { get; set; } = SKColors.Transparent;
        public SKColor OutlineColor { get; set; } = SKColors.Transparent;
        public double OutlineWidth { get; set; }
        public double FontSize { get; set; } = 12;
        public FontWeight FontWeight { get; set; }
        public HorizontalAlignment HorizontalAligment { get; set; } = HorizontalAlignment.Center;
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }
}
