/*
 * Creates a 2D MapView with fixed interaction, wrap-around and selection settings, and gives it a
 * sketch editor styled for editing geometry. The symbols are static readonly instances shared by
 * every MapView this builder creates. Changing a property on one of them therefore changes it in
 * every built view. Build runs the base configuration first, then the optional zoom switch, and
 * attaches the sketch editor last.
 */
using System.Drawing;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.RealTime;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using BRAVEBEX.Definitions.FeatureSwitcher;

namespace BRAVEBEX.Maps.MapManagement.Manager
{
	public class MapViewBuilder
	{
		/// <summary>
		/// This black outline of width 1 is reused by the three vertex symbols below.
		/// </summary>
		private static readonly SimpleLineSymbol globalOutlineStyle = new SimpleLineSymbol { Style = SimpleLineSymbolStyle.Solid, Color = Color.Black, Width = 1 };
		private static readonly SimpleMarkerSymbol myMidVertexSymbol = new SimpleMarkerSymbol { Style = SimpleMarkerSymbolStyle.Square, Color = Color.White, Size = 17, Outline = globalOutlineStyle };
		private static readonly SimpleMarkerSymbol myVertexSymbol = new SimpleMarkerSymbol { Style = SimpleMarkerSymbolStyle.Circle, Color = Color.FromArgb(255, 255, 255, 255), Size = 32, Outline = globalOutlineStyle };
		private static readonly SimpleMarkerSymbol mySelectedVertexSymbol = new SimpleMarkerSymbol { Style = SimpleMarkerSymbolStyle.Circle, Color = ColorTranslator.FromHtml("#df8506"), Size = 32, Outline = globalOutlineStyle };
		private static readonly SimpleLineSymbol myPolylineSymbol = new SimpleLineSymbol { Style = SimpleLineSymbolStyle.Solid, Color = Color.FromArgb(0, 255, 255), Width = 2 };
		private static readonly SimpleLineSymbol myLineStyleEditGeo = new SimpleLineSymbol { Style = SimpleLineSymbolStyle.Dot, Color = Color.FromArgb(255, 0, 255, 255), Width = 2 };
		/// <summary>
		/// The alpha of 30 makes the sketch fill a mostly transparent green behind a dotted cyan
		/// outline.
		/// </summary>
		private static readonly SimpleFillSymbol fillSymbol = new SimpleFillSymbol { Style = SimpleFillSymbolStyle.Solid, Color = Color.FromArgb(30, 0, 255, 0), Outline = myLineStyleEditGeo };

		public MapView Build()
		{
			// Magnifier and rotation gestures are turned off, and wrap-around is disabled, so the
			// map does not repeat past the date line.
			var mapView = new MapView
			{
				//alignment of map, black around the map or grey
				BackgroundGrid = new BackgroundGrid(
				Color.Black, Color.White, 0, 100),
				InteractionOptions = new MapViewInteractionOptions
				{
					IsMagnifierEnabled = false,
					IsRotateEnabled = false
				},
				WrapAroundMode = WrapAroundMode.Disabled,
				SelectionProperties = new SelectionProperties
				{
					Color = Color.FromArgb(255, 0, 200, 255)
				}
			};

			// Zoom interaction is explicitly set to enabled only when the TrilliumGimbalFeature
			// switch reports enabled. Otherwise the option keeps whatever default
			// MapViewInteractionOptions gives it.
			if (Feature<TrilliumGimbalFeature>.Is().Enabled)
			{
				mapView.InteractionOptions.IsZoomEnabled = true;
			}

			SetupSketchEditor(mapView);
			
			return mapView;
		}

		/// <summary>
		/// Replaces any existing sketch editor with a new one that hides vertex numbers. It then
		/// assigns the shared vertex, mid-vertex, selected-vertex, line and feedback-fill symbols:
		/// white squares of size 17, white circles of size 32, orange circles of size 32, a cyan
		/// line and a translucent green fill.
		/// </summary>
		private static void SetupSketchEditor(MapView mapView)
		{
			mapView.SketchEditor = new SketchEditor
			{
				Style = new SketchStyle
				{
					ShowNumbersForVertices = false,
				}
			};

			mapView.SketchEditor.Style.MidVertexSymbol = myMidVertexSymbol;
			mapView.SketchEditor.Style.SelectedVertexSymbol = mySelectedVertexSymbol;
			mapView.SketchEditor.Style.VertexSymbol = myVertexSymbol;
			mapView.SketchEditor.Style.LineSymbol = myPolylineSymbol;
			mapView.SketchEditor.Style.FeedbackFillSymbol = fillSymbol;
		}
	}
}
