using System;
using System.Linq;
using BRAVEBEX.Maps.Abstractions.Graphics;
using SharpKml.Base;
using SharpKml.Dom;
using SkiaSharp;

namespace BRAVEBEX.Maps.KML
{
    public partial class KmlFileHandler
    {
        /// <summary>Marker size (pt) of an icon with scale 1.</summary>
        private const double IconSize = 10;

        /// <summary>
        /// Colour and width of the style a placemark refers to ("#id"), looked up among the loaded document's styles,
        /// then the predefined ones (in this handler's document); fill = the polygon style, else the line (or icon) style.
        /// </summary>
        private QSSymbolStyle GetColorFromStyleID(Uri styleUrl, bool fill)
        {
            // Returned unchanged when no style matches: white with width 1, so a geometry never
            // has a null style.
            var result = new QSSymbolStyle { Color = SKColors.White, Width = 1 };
            string id = styleUrl?.OriginalString.TrimStart('#') ?? "";
            var fileStyles = (_file.kmlFile?.Root as Kml)?.Feature?.Styles.OfType<Style>() ?? Enumerable.Empty<Style>();
            // Styles of the loaded file come first, so on a duplicate id they win over the
            // predefined ones.
            Style? style = fileStyles.Concat(_file.document.Styles.OfType<Style>()).FirstOrDefault(s => s.Id == id);
            if (style == null)
            {
                return result;
            }
            // ?? binds tighter than ?:, so fill reads only the polygon colour; without fill the
            // line colour is used, then the icon colour.
            Color32? color = fill ? style.Polygon?.Color : style.Line?.Color ?? style.Icon?.Color;
            if (color.HasValue)
            {
                result.Color = new SKColor(color.Value.Red, color.Value.Green, color.Value.Blue, color.Value.Alpha);
            }
            // Line width wins; otherwise the icon scale times IconSize, e.g. scale 1.5 gives 15
            // and no scale gives 10.
            result.Width = style.Line?.Width ?? (style.Icon?.Scale ?? 1) * IconSize;
            return result;
        }
    }
}
