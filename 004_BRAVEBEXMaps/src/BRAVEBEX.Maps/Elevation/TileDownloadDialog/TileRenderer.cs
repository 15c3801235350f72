/*
 * Draws a one-degree square for every elevation tile over an imagery basemap and colours it by the
 * tile's download status. Each graphic carries a Status and a TileName attribute, and the
 * overlay's unique-value renderer picks the fill from Status. OnTileDownloaded rewrites Status as
 * downloads progress, and a map tap reads both attributes to raise TileDownloadRequested for tiles
 * that are neither downloaded nor downloading. Graphics are built on a background task and added
 * on the UI thread, and Dispose detaches the overlay and tap handler from the map view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using GenericViews.Dialogs;
using log4net;
using Microsoft.Win32.SafeHandles;
using BRAVEBEX.Definitions.Elevation;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Maps.Definitions;
using BRAVEBEX.Maps.Graphics;
using Color = System.Drawing.Color;

namespace BRAVEBEX.Maps.Elevation.TileDownloadDialog
{
    public class TileRenderer : IDisposable
    {
        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// Shared by all instances and built once in the static constructor; every fill uses the
        /// same white outline.
        /// </summary>
        public static SimpleLineSymbol TileOutlineSymbol;
        public static SimpleFillSymbol TileFillSymbolDefault;
        public static SimpleFillSymbol TileFillSymbolWaiting;
        public static SimpleFillSymbol TileFillSymbolDownloaded;
        public static SimpleFillSymbol TileFillSymbolDownloading;
        public static SimpleFillSymbol TileFillSymbolError;

        /// <summary>
        /// Every status string in this class comes from here, so the renderer's values and the
        /// attributes written and compared elsewhere match.
        /// </summary>
        private string TileDownloadStatusToString(TileDownloadStatus status)
        {
            return status.ToString();
        }

        static readonly ILog log = LogManager.GetLogger(typeof(TileRenderer));
        private readonly SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, true);
        bool _disposed;
        MapView _mapView;
        ITiledElevationDataProvider _tiledElevationDataProvider;
        /// <summary>
        /// Holds one polygon graphic per tile; Dispose sets it to null, which the background add in
        /// CreateSRTMGraphics checks for.
        /// </summary>
        GraphicsOverlay _srtmTileOverlay = new GraphicsOverlay();

        static TileRenderer()
        {
            /// Create default tile symbols
            TileOutlineSymbol = new SimpleLineSymbol
            {
                Style = SimpleLineSymbolStyle.Solid,
                Color = Color.White,
                Width = 1.0,
            };
            // Alpha 80 of 255 keeps most fills translucent over the imagery; the waiting fill at
            // 200 is nearly opaque.
            TileFillSymbolDefault = new SimpleFillSymbol
            {
                Color = Color.FromArgb(80, 255, 255, 255),
                Outline = TileOutlineSymbol,
            };
            TileFillSymbolWaiting = new SimpleFillSymbol
            {
                Color = Color.FromArgb(200, 220, 220, 220),
                Outline = TileOutlineSymbol,
            };
            TileFillSymbolDownloaded = new SimpleFillSymbol
            {
                Color = Color.FromArgb(80, 0, 255, 0),
                Outline = TileOutlineSymbol,
            };
            TileFillSymbolDownloading = new SimpleFillSymbol
            {
                Color = Color.FromArgb(80, 255, 255, 0),
                Outline = TileOutlineSymbol,
            };
            TileFillSymbolError = new SimpleFillSymbol
            {
                Color = Color.FromArgb(80, 255, 0, 0),
                Outline = TileOutlineSymbol,
            };
        }

        /// <summary>
        /// Construct a TileRender. Expects an initialized MapView and a TiledElevationDataProvider
        /// </summary>
        /// <param name="mapView"></param>
        /// <param name="tiledElevationDataProvider"></param>
        public TileRenderer(
            MapView mapView,
            ITiledElevationDataProvider tiledElevationDataProvider,
            IMessageBoxService messageBoxService)
        {
            _mapView = mapView;
            _tiledElevationDataProvider = tiledElevationDataProvider;
            _messageBoxService = messageBoxService;
            // Replaces any map already on the view with an imagery basemap.
            _mapView.Map = new Map(new Basemap(BasemapStyle.ArcGISImagery));
            // If the view has no overlay collection, the tiles are built but never shown.
            _mapView.GraphicsOverlays?.Add(_srtmTileOverlay);
            _mapView.GeoViewTapped += OnMapViewTapped;

            /// Set the default renderer for graphics in this overlay to perform custom rendering of each tile.
            UniqueValueRenderer renderer = new UniqueValueRenderer();
            // The renderer reads the Status attribute; each UniqueValue takes a description, a
            // label, a symbol and the status string to match. NotDownloaded has no entry and falls
            // back to the default fill.
            renderer.FieldNames.Add("Status");
            renderer.UniqueValues.Add(new UniqueValue(
                "File Downloaded",
                "Status Downloaded",
                TileFillSymbolDownloaded,
                TileDownloadStatusToString(TileDownloadStatus.Downloaded)));
            renderer.UniqueValues.Add(new UniqueValue(
                "Downloading File",
                "Downloading",
                TileFillSymbolDownloading,
                TileDownloadStatusToString(TileDownloadStatus.Downloading)));
            renderer.UniqueValues.Add(new UniqueValue(
                "Waiting For Download",
                "Waiting",
                TileFillSymbolWaiting,
                TileDownloadStatusToString(TileDownloadStatus.Waiting)));
            renderer.UniqueValues.Add(new UniqueValue(
                "File Error",
                "File Error",
                TileFillSymbolError,
                TileDownloadStatusToString(TileDownloadStatus.Error)));
            renderer.DefaultSymbol = TileFillSymbolDefault;
            renderer.DefaultLabel = "Default";
            _srtmTileOverlay.Renderer = renderer;

            // Returns at once; tiles appear as the background task adds them.
            CreateSRTMGraphics();
        }

        /// <summary>
        /// Alert the TileRenderer that a tile has been downloaded (intended to be used as an event handler)
        /// </summary>
        /// <param name="tileName"></param>
        /// <param name="status"></param>
        public void OnTileDownloaded(string tileName, TileDownloadStatus status)
        {
            // Matching uses Contains, so the first graphic whose TileName includes tileName is
            // updated; an unknown name changes nothing, and errors are only logged.
            try
            {
                // Get the appropriate elevation tile (from the event arguments) and update the attributes accordingly
                var selectedGraphic = _srtmTileOverlay.Graphics
                    .Where(curGraphic => curGraphic.Attributes["TileName"]?.ToString()?.Contains(tileName) ?? false)
                    .FirstOrDefault();
                if (selectedGraphic != null)
                {
                    // Writing the attribute is enough, since the overlay renderer picks the new
                    // fill from it.
                    selectedGraphic.Attributes["Status"] = TileDownloadStatusToString(status);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error updating tile graphic - " + ex.Message);
            }    
        }

        // Creates graphics for each SRTM tile (polygon and text that says the tile number)
        // and adds them to the graphics overlay
        public void CreateSRTMGraphics()
        {
            // Runs off the UI thread and is not awaited, so exceptions in it do not reach the
            // caller. It adds one graphic per tile without clearing the overlay, so each call
            // after the constructor's adds another full set.
            Task.Run(() =>
            {
                /// Iterate through each tile
                foreach (var tileID in _tiledElevationDataProvider.GetTileIds())
                {
                    /// Determine the status of this tile
                    string status = TileDownloadStatusToString(_tiledElevationDataProvider.HasLocalFile(tileID) ?
                        TileDownloadStatus.Downloaded :
                        TileDownloadStatus.NotDownloaded);
                    
                    /// Get the coordinates of the tile boundaries
                    double boundLat = tileID.Lat;
                    double boundLon = tileID.Lon;
                    
                    // Each tile spans one degree north and east of its id: id 45, 6 covers 45 to
                    // 46 north and 6 to 7 east.
                    double swlat = boundLat;
                    double nwlat = boundLat + 1;
                    double swlon = boundLon;
                    double nwlon = boundLon + 1;

                    /// For tiles with a western longitude of 179, the eastern longitude is set to 179.99999.
                    if (nwlon >= 180)
                    {
                        nwlon = 179.99999;
                    }

                    /// Corner points of the tile
                    MapPoint coords1 = (MapPoint)GeometryEngine.Project(new MapPoint(swlon, swlat, QSSpatialReferences.Wgs84), QSSpatialReferences.Mercator);
                    MapPoint coords2 = (MapPoint)GeometryEngine.Project(new MapPoint(nwlon, swlat, QSSpatialReferences.Wgs84), QSSpatialReferences.Mercator);
                    MapPoint coords3 = (MapPoint)GeometryEngine.Project(new MapPoint(nwlon, nwlat, QSSpatialReferences.Wgs84), QSSpatialReferences.Mercator);
                    MapPoint coords4 = (MapPoint)GeometryEngine.Project(new MapPoint(swlon, nwlat, QSSpatialReferences.Wgs84), QSSpatialReferences.Mercator);

                    /// List of corners
                    List<MapPoint> graphicCornerPoints = new List<MapPoint>
                    {
                        coords1,
                        coords2,
                        coords3,
                        coords4
                    };

                    // Corners go in order SW, SE, NE, NW, tracing the square once.
                    Graphic srtmPolyGraphic = new QSGraphic
                    {
                        Geometry = new Polygon(graphicCornerPoints)
                    };
                    // Status and TileName are the keys the renderer, OnTileDownloaded and the tap
                    // handler read.
                    srtmPolyGraphic.Attributes.Add("Status", status);
                    srtmPolyGraphic.Attributes.Add("TileName", tileID.ToTileName());
                    /// Added on the UI thread, where the map view and Dispose use the overlay
                    _mapView.Dispatcher.Invoke(() => _srtmTileOverlay?.Graphics.Add(srtmPolyGraphic));
                }
                return true;
            });
        }

        /// <summary>
        /// Identifies graphics within a tolerance of 1 and takes the top one. Downloaded tiles get
        /// a notice, Downloading tiles are ignored, and every other status, including Waiting and
        /// Error, raises TileDownloadRequested with the tile name.
        /// </summary>
        private async void OnMapViewTapped(object sender, GeoViewInputEventArgs e)
        {
            /// Identify the area tapped by the user to determine the graphic at the clicked location
            IdentifyGraphicsOverlayResult identifyResults = null;
            try
            {
                identifyResults =
                        await _mapView.IdentifyGraphicsOverlayAsync(_srtmTileOverlay, e.Position, 1, false);
            }
            catch (ArcGISRuntimeException)
            {
            }
            // An identify error leaves identifyResults null, so the tap does nothing.
            if (identifyResults != null && identifyResults.Graphics.Count > 0)
            {
                Graphic selectedGraphic = identifyResults.Graphics[0];
                string graphicName = selectedGraphic?.Attributes["TileName"]?.ToString() ?? "";
                if(selectedGraphic?.Attributes["Status"]?.ToString()?.Equals(TileDownloadStatusToString(TileDownloadStatus.Downloaded)) == true)
                {
                    _messageBoxService.Notify(GenericViews.GenericMessageBox.QSMessageBoxType.Information, string.Format(Language.TileRenderer_FileAlreadyDownloaded, graphicName));
                }
                else if (!(selectedGraphic?.Attributes["Status"]?.ToString()?.Equals(TileDownloadStatusToString(TileDownloadStatus.Downloading)) == true))
                {
                    // The event starts with an empty handler, so invoking it is harmless with no
                    // subscribers.
                    TileDownloadRequested?.Invoke(graphicName);
                }
            }
        }

        /// <summary>
        /// This method is called when a tile is ready for downloading.
        /// The owner of the tilerenderer is expected to subscribe a callback to this method 
        /// and perform the actual downloading when prompted.
        /// </summary>
        public event Action<String> TileDownloadRequested = (str) => { };

        #region IDisposable implementation

        /// <summary>
        /// Forces a full garbage collection and waits for finalizers after releasing the overlay.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                _handle.Dispose();

                /// Remove the overlay
                _srtmTileOverlay.Graphics.Clear();
                _mapView.GraphicsOverlays?.Remove(_srtmTileOverlay);

                /// Clean up the map
                _mapView.GeoViewTapped -= OnMapViewTapped;
                _srtmTileOverlay.Renderer = null;
                // After this, background adds become no-ops through their null check, and a later
                // OnTileDownloaded hits a null overlay and only logs the error.
                _srtmTileOverlay = null;
            }

            _disposed = true;
        }

        #endregion
    }
}
