using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRAVEBEX.Definitions.JSON;
using BRAVEBEX.Icons;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Graphics;
using BRAVEBEX.Maps.ESRI;
using BRAVEBEX.Maps.Graphics;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Grid = System.Windows.Controls.Grid;
using Stretch = System.Windows.Media.Stretch;
using System.Drawing;
using System.IO;
using Polygon = Esri.ArcGISRuntime.Geometry.Polygon;
using Polyline = Esri.ArcGISRuntime.Geometry.Polyline;

namespace BRAVEBEX.Maps.Manager
{
    internal class GeoJsonOverlayManager : IGeoJsonOverlayManager
    {
        #region Private members
        private readonly EsriViews _mainMapContext;
        private GeoJsonOverlayFile _traversalsFile;
        private string LayerIdentifier => "geoJson";
        #endregion

        #region Private Helpers
        private readonly string _userOverlayFolderPath = BRAVEBEX.Definitions.General.QSDirectory.GetWorkspace(@"\Maps\Layer\GeoJson");
        private readonly string _userOverlayFileName = "overlay.geojson";
        #endregion

        #region Public Functions
        public GeoJsonOverlayManager(EsriViews mainMapContext)
        {
            _mainMapContext = mainMapContext;
        }
        public async Task ActiveteTraversalsOverlay(string fileJsonContent)
        {
            // The workspace folder must already exist; only the file is created if missing.
            // WriteAllText replaces any earlier content.
            string geoJsonFilePath = Path.Combine(_userOverlayFolderPath, _userOverlayFileName);
            if (!File.Exists(geoJsonFilePath))
                File.Create(geoJsonFilePath).Close(); //Create a new GeoJson file here if it doesn't exist.
            //Write the contents of the JArray from the data client to the local file.
            File.WriteAllText(geoJsonFilePath, fileJsonContent);

            //Create the file object and add its data to the map.
            _traversalsFile = new GeoJsonOverlayFile(geoJsonFilePath);
            // Always true right after the constructor call.
            if (_traversalsFile is not null)
                await ApplyToMapAndScene();
        }

        void RemoveAllOverlays(GraphicsOverlayCollection overlays)
        {
            if (overlays is null)
                return;
            // Walks backwards so RemoveAt does not shift overlays that are still to be checked.
            for (int i = overlays.Count - 1; i >= 0; i--)
            {
                var overlay = overlays[i];
                if (overlay.Id == LayerIdentifier)
                {
                    overlay.IsVisible = false; //Set visibility to false for My Scene compatibility
                    overlays.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Update/Add overlay to the overlays collections of map view and scene view
        /// </summary>
        /// <returns></returns>
        public async Task ApplyToMapAndScene()
        {
            //Apply to: Map View
            var mapView = _mainMapContext.MapView;
            //Remove the existing GeoJSON overlays
            RemoveAllOverlays(mapView.GraphicsOverlays);

            //Add/Update layers
            if (_traversalsFile is not null)
            {
                //Map View
                await AddLayerToMap(_traversalsFile, mapView);
            }
        }

        /// <summary>
        /// Fill the overlays of a GeoJSON file and add them to the map view
        /// </summary>
        /// <param name="file"></param>
        /// <param name="mapView"></param>
        /// <returns></returns>
        async Task AddLayerToMap(GeoJsonOverlayFile file, MapView mapView)
        {
            //Adds overlays to map using the cached references.
            file.MilSpecSymbolsOverlay = null;
            // Cleared first; FillOverlays assigns all three only at its end, so if it throws
            // nothing stale is added.
            file.GenericSymbolsOverlay = null;
            file.LineOverlay = null;
            // Reads the file from disk, so the content must already be written by
            // ActiveteTraversalsOverlay.
            await FillOverlays(file);
            if (mapView.GraphicsOverlays is not null)
            {
                if (file.MilSpecSymbolsOverlay is not null) //Adds mil-spec symbols to the map.
                {
                    // All three overlays share one Id so RemoveAllOverlays and ToggleVisibility
                    // can find them all.
                    file.MilSpecSymbolsOverlay.Id = LayerIdentifier;
                    mapView.GraphicsOverlays.Add(file.MilSpecSymbolsOverlay);
                }
                if (file.GenericSymbolsOverlay is not null) //Adds generic symbols to the map, all other points that do not use icons will be rendered this way.
                {
                    file.GenericSymbolsOverlay.Id = LayerIdentifier;
                    mapView.GraphicsOverlays.Add(file.GenericSymbolsOverlay);
                }
                if (file.LineOverlay is not null) //Add line segments to the map, any lines are rendered this way.
                {
                    file.LineOverlay.Id = LayerIdentifier;
                    mapView.GraphicsOverlays.Add(file.LineOverlay);
                }
            }
        }

        /// <summary>
        /// Update the content of a layer object/file using JSON string or a valid geoJson file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        async Task FillOverlays(GeoJsonOverlayFile file)
        {
            if (file is null)
                return;

            // Features whose geometry type is not Point or LineString are skipped without notice.
            string jsonFile = file.FilePath;
            //Create a dictionary with a defined stylex file for the symbols.
            DictionarySymbolStyle style = await DictionarySymbolStyle.CreateFromFileAsync(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\Styles\mil2525d.stylx");
            DictionaryRenderer Renderer = new(style);
            //Create a generic symbol to use for any points that aren't using an icon, default to red filled in circle. Points can render icons or generic symbols.
            SimpleMarkerSymbol generic = new(SimpleMarkerSymbolStyle.Circle, System.Drawing.Color.FromArgb(200, 255, 0, 0), 20);
            //Create a generic line symbol to use for linestrings, default to blue dodger. Line strings use a different renderer.
            SimpleLineSymbol lineS = new(SimpleLineSymbolStyle.Solid, System.Drawing.Color.DodgerBlue, 5);
            //Get the features from the data client and load the file into a JArray object using the JSon string.
            dynamic jsonFileJSON = JsonConvert.DeserializeObject(File.ReadAllText(jsonFile));
            // The JSON must have a top-level "features" array; otherwise this cast or the loop
            // below fails.
            JArray json = jsonFileJSON.features;

            GraphicsOverlay GenericSymbols = new()
            {
                //Set the renderer so points render using the created generic symbol object.
                Renderer = new SimpleRenderer(generic)
            };
            GraphicsOverlay MilSpecSymbols = new()
            {
                //Set the renderer so points render using the mil-spec dictionary renderer.
                Renderer = Renderer
            };
            GraphicsOverlay Lines = new()
            {
                //Set the renderer so line strings render using the created line symbol object.
                Renderer = new SimpleRenderer(lineS)
            };
            //Main processing loop to fill the overlay collection(s).
            for (int i = 0; i < json.Count; i++)
            {
                //Set the feature to a variable to make referencing its components simpler.
                dynamic feature = json[i];
                //Read the MIL-STD-2525 label from the features properties element.
                string SIDC = feature.properties.description;
                //Read the local ID from the features properties element.
                string localID = feature.properties.title;
                //Read the type of GeoJSON icon from the features geometry element.
                string geoType = feature.geometry.type;
                //Create a dictionary of attributes, currently the app generates a dictionary of properties, which works a little better. Attributes can be
                //created later if there is a need to do so.
                JObject properties = feature.properties;
                //Create the feature data object from the properties.
                GeoJSONData FeatureData = new GeoJSONData(properties.ToObject<Dictionary<string, object>>())
                {
                    ShowData = ShowData
                };

                //Points use the single coordinate pair provided and will always be centered on this location.
                switch (geoType)
                {
                    // Each point lands in exactly one overlay: tracks in the generic one (hidden),
                    // points with a _style code in the mil-spec one, all others in the generic
                    // one.
                    case "Point":
                        // GeoJSON positions are [x, y], and MapPoint takes x first, so
                        // coordinates[0] goes in the first argument.
                        double Lat1 = (double)feature.geometry.coordinates[0];
                        double Lon1 = (double)feature.geometry.coordinates[1];

                        //Create a mappoint object using the coordinates.
                        MapPoint startWGSPoint1 = (MapPoint)GeometryEngine.Project(new MapPoint(Lat1, Lon1, SpatialReferences.Wgs84), SpatialReferences.WebMercator);

                        //Create a new graphic object.
                        QSGraphic graphic1 = new QSGraphic
                        {
                            //Set the graphic's geometry equal to the created mappoint object
                            Geometry = startWGSPoint1,
                        };
                        //Load values from the JSON file containing the features data into the FeatureData object.
                        //If the user opens an existing GeoJSON file, it may not fully comply with the formatting requirements documented in the manual.
                        //If additional keys are present, they will appear in that feature's attribute dictionary from the properties string once the file is loaded.
                        FeatureData.Lat = startWGSPoint1.X;
                        // ShowData later builds a Web Mercator MapPoint(Lat, Lon), so Lat and Lon
                        // must carry the projected X and Y, not degrees.
                        FeatureData.Lon = startWGSPoint1.Y;
                        //Add attributes which can be used to identify the point when clicked.
                        graphic1.Attributes.Add("title", localID);
                        graphic1.Attributes.Add("desc", SIDC);
                        //Add the feature data to the features attributes.
                        graphic1.Attributes.Add("Feature", FeatureData);
                        graphic1.Attributes.Add("Model", new ShapeGraphicModel());
                        if (properties.ContainsKey("Tracking ID"))
                            ((Graphic)graphic1).Attributes.Add("id", properties.Value<string>("Tracking ID"));
                        // Track points start hidden and get an "id" from "Tracking ID";
                        // ToggleVisibility needs both "type" and "id", so only these graphics are
                        // shown or hidden when a callout opens or closes.
                        if (properties.ContainsKey("type") && feature.properties.type == "track")
                        {
                            ((Graphic)graphic1).Attributes.Add("type", "track");
                            graphic1.IsVisible = false;
                            GenericSymbols.Graphics.Add(graphic1);
                        }
                        else if (properties.ContainsKey("_style"))
                        {
                            //If the _style field is passed in create a key-value in the attribute's list using the string that's passed through the _style field.
                            string sidc = properties["_style"].Value<string>("code");
                            ((Graphic)graphic1).Attributes.Add("sidc", sidc);
                            MilSpecSymbols.Graphics.Add(graphic1);
                        }
                        else
                        {
                            GenericSymbols.Graphics.Add(graphic1);
                        }

                        break;
                    case "LineString":
                        //If a valid json feature is using a line string, loop through all coordinates in this feature.
                        JArray coords = feature.geometry.coordinates;

                        PolylineBuilder Line = new(SpatialReferences.Wgs84);
                        foreach (var coord in coords)
                        {
                            double LatTrack = (double)coord[0];
                            double LonTrack = (double)coord[1];
                            //Add the coordinate to the list of vertices in the polyline.
                            Line.AddPoint(LatTrack, LonTrack);
                        }
                        //Set the line point collection.
                        QSGraphic graphicLine1 = new QSGraphic
                        {
                            //Polylines can be built point by point.
                            Geometry = (Polyline)GeometryEngine.Project(Line.ToGeometry(), SpatialReferences.WebMercator)
                        };

                        //Lines attach attributes to the midpoint using the vertex list.
                        dynamic midpoint = coords[coords.Count / 2];
                        // The callout anchor of a line is its middle vertex, index Count / 2: 5
                        // vertices give index 2, 4 vertices also give index 2. An empty coordinate
                        // array throws here.
                        MapPoint midWGSPoint = (MapPoint)GeometryEngine.Project(new MapPoint((double)midpoint[0], (double)midpoint[1], SpatialReferences.Wgs84), SpatialReferences.WebMercator);
                        FeatureData.Lat = midWGSPoint.X;
                        FeatureData.Lon = midWGSPoint.Y;
                        //Load the feature, title, and description as attributes so when a line is clicked, the application can label them.
                        graphicLine1.Attributes.Add("title", localID);
                        graphicLine1.Attributes.Add("desc", SIDC);
                        graphicLine1.Attributes.Add("Feature", FeatureData);
                        graphicLine1.Attributes.Add("Model", new ShapeGraphicModel());
                        //Add the line object to the list of line symbols.
                        Lines.Graphics.Add(graphicLine1);
                        break;
                }
            }
            file.GenericSymbolsOverlay = GenericSymbols;
            file.MilSpecSymbolsOverlay = MilSpecSymbols;
            file.LineOverlay = Lines;
        }

        /// <summary>
        /// Show the attributes of a feature in a callout on the map view
        /// </summary>
        /// <returns></returns>
        public async Task ShowData(GeoJSONData data)
        {
            //Create a string to concatenate all the attributes within the dictionary.
            string attributesString = ""; //There are likely easier ways to do this.
            //Only need the key and value, we only need to iterate each pair in the dictionary otherwise.
            //Style is added programmatically, there is no point in displaying it to the user, since they would not know what a valid stylx file could be in this context.
            foreach (KeyValuePair<string, string> pair in data)
            {
                // _style is skipped because it is an object, not plain text for the user.
                if (pair.Key == "_style")
                    continue;
                //Create a 50 character justification so the string doesnt exceed the potential width of the screen if there are long string of characters.
                //To keep it simple the manual says to use specific keys/values that won't stretch the schema, but they could but anything.
                //If we wanted  to add file validation we could look for odd character combinations, none at the moment assumes friendly people creating their own GeoJSON content
                int i = 0;
                // Cuts the key into 50-character pieces joined by a newline and tab: a
                // 120-character key gives 50, 50 and 20. A key of exactly 50 stays on one line.
                while (pair.Key.Length - i * 50 > 50)
                {
                    attributesString += pair.Key.Substring(i * 50, 50) + "\n\t";
                    i += 1;
                }
                attributesString += pair.Key.Substring(i * 50) + ": ";
                i = 0;
                while (pair.Value.Length - i * 50 > 50)
                {
                    attributesString += pair.Value.Substring(i * 50, 50) + "\n\t";
                    i += 1;
                }
                attributesString += pair.Value.Substring(i * 50) + "\n";
            }
            //Create style object to be used to create the callout to the map view.
            var style = new CalloutDefinition("GeoJSON Data", attributesString)
            {
                Tag = new object(),
                MaxWidth = 500,
                ButtonImage = await ImageResourceAccess.Instance.SearchIconRequest("Action.x_red", 40).ToRuntimeImageAsync()
        };
            // Create the contents of the callout.
            CalloutDefinition callout = style;
            // Set the action to perform when the callout is tapped.
            callout.OnButtonClick = (o) =>
            {
                // Relies on the "key: value" lines built in ShowData. A value longer than 50
                // characters is wrapped, so only its first 50 characters are on the matching line.
                var trackingId = ExtractTrackingId(callout.DetailText);
                if (trackingId != null)
                {
                    ToggleVisibility(trackingId, false);
                }
                //Once the button is tapped, dismiss the callout.
                _mainMapContext.MapView.DismissCallout();
            };

            //Show the callout, positioned at the geographic center of the Graphic
            _mainMapContext.MapView.ShowCalloutAt(new MapPoint(data.Lat, data.Lon, SpatialReferences.WebMercator), callout);
            //If displaying a callout, crashing if a user tries to create a callout and DismissCallout is never called.
            _mainMapContext.MapView.ShowCalloutAt(new MapPoint(data.Lat, data.Lon, SpatialReferences.WebMercator), GenerateCalloutContents(callout), default(System.Windows.Point));
        }

        private string ExtractTrackingId(string json)
        {
            // The first line containing "Tracking ID" wins, even if that text appears in another
            // key or value.
            var trackingId = json?.Split("\n")
                .FirstOrDefault(x => x.Contains("Tracking ID"));
            if (trackingId != null)
            {
                // Takes the text between the first and second ": ", e.g. "Tracking ID: T7" gives
                // "T7".
                trackingId = trackingId.Split(": ")[1];
            }
            return trackingId;
        }

        /// <summary>
        /// Display a callout using the user provided string
        /// </summary>
        /// <returns></returns>
        private UIElement GenerateCalloutContents(CalloutDefinition style)
        {
            // Create a simple set of content controls and apply the defined/provided style.
            var content = new Grid();
            // NaN or a non-positive MaxWidth leaves the grid unconstrained.
            if (!double.IsNaN(style.MaxWidth) && style.MaxWidth > 0)
                content.MaxWidth = style.MaxWidth;

            content.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            content.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            if (!string.IsNullOrWhiteSpace(style.Text))
            {
                content.Children.Add(new TextBlock
                {
                    Text = style.Text,
                    FontSize = 15,
                    Margin = new Thickness(15, 10, 10, 0),
                    Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                    FontWeight = FontWeights.Bold,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center
                });

                // Column 0 is for the icon, column 1 for the text, column 2 for the close button.
                Grid.SetColumn(content.Children[0], 1);
            }

            if (!string.IsNullOrWhiteSpace(style.DetailText))
            {
                content.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                content.Children.Add(new TextBlock
                {
                    Text = style.DetailText,
                    Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                    Margin = new Thickness(15, 0, 10, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });

                Grid.SetColumn(content.Children[content.Children.Count - 1], 1);
                Grid.SetRow(content.Children[content.Children.Count - 1], 1);
            }

            if (style.Icon is not null)
            {
                //Render the image to the screen using the runtime extension to render the image to image source.
                Action<ImageSource> addImage = (ImageSource src) =>
                {
                    Image image = new() { Source = src, Stretch = Stretch.None, Margin = new Thickness(0, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

                    // Images larger than 40 in either dimension are scaled down uniformly to fit
                    // 40 by 40; smaller ones keep their native size.
                    if (style.Icon.Width > 40 || style.Icon.Height > 40) // arbitrary size so icon doesnt exceed callout size/stretch the callout
                    {
                        image.MaxWidth = 40;
                        image.MaxHeight = 40;
                        image.Stretch = Stretch.Uniform;
                    }

                    Grid.SetRowSpan(image, 2);
                    content.Children.Add(image);
                };

                // The icon is added only after the image loads and only on the UI thread. The grid
                // has already been returned by then, so the icon appears later, and a failed load
                // adds nothing.
                style.Icon?.ToImageSourceAsync().ContinueWith(t => addImage(t.Result), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }

            if (style.ButtonImage is not null)
            {
                //Render the image to the screen using the runtime extension to render the image to image source.
                Action<ImageSource> addImage = (ImageSource src) =>
                {
                    if (src is null)
                        return;

                    Button button = new()
                    {
                        BorderThickness = new Thickness(0),
                        Background = new SolidColorBrush(Colors.Transparent),
                        Margin = new Thickness(5, 0, 15, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        //Set the padding for the entire button to 0 so the xPadding field works correctly.
                        Padding = new Thickness(0)
                    };

                    Image buttonImage = new() { Source = src, Stretch = Stretch.None };

                    if (style.ButtonImage.Width > 40 || style.ButtonImage.Height > 40) // arbitrary size so button image doesent exceed callout size/stretch the callout
                    {
                        buttonImage.MaxWidth = 40;
                        buttonImage.MaxHeight = 40;
                        buttonImage.Stretch = Stretch.Uniform;
                    }
                    //Update the grid row/span and attach any custom attributes.
                    Grid.SetRowSpan(button, 2);
                    Grid.SetColumn(button, 2);
                    button.Content = buttonImage;
                    content.Children.Add(button);

                    Action<object> handler = style.OnButtonClick;
                    if (handler is not null)
                        button.Click += (s, e) => { handler(style.Tag); };
                };

                // As with the icon, the close button appears once its image has loaded; if loading
                // fails the callout has no button.
                style.ButtonImage?.ToImageSourceAsync().ContinueWith(t => addImage(t.Result), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
            //To change the transparency of the callout use \\color.A<256 to convert to fractional transparency for instance \\color.A = 256*0.5
            content.Background = System.Windows.Media.Brushes.Black;
            // Opacity applies to the whole grid, text and button included, not only the
            // background.
            content.Opacity = 0.3;
            var trackingId = ExtractTrackingId(style.DetailText);
            if (trackingId != null)
            {
                // Building the callout for a feature with a tracking ID shows its hidden track
                // points. The close button hides them again.
                ToggleVisibility(trackingId, true);
            }
            return content;
        }

        private void ToggleVisibility(string trackingId, bool visible)
        {
            // Only overlays tagged with LayerIdentifier are searched, so graphics in other
            // overlays are never changed.
            foreach (var overlay in _mainMapContext.MapView.GraphicsOverlays
                .Where(x => x.Id == LayerIdentifier))
            {
                overlay.Graphics
                    .Where(x => x.Attributes.ContainsKey("type")
                        && x.Attributes.ContainsKey("id")
                        && x.Attributes.TryGetValue("id", out var id)
                        && (string)id == trackingId)
                    .ToList().ForEach(x => x.IsVisible = visible);
            }
        }
        #endregion
    }
}
