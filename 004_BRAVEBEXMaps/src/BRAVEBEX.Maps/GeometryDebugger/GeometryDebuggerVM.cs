/*
 * Opens one debugger window with its own map view, an imagery basemap and a single graphics
 * overlay, and shows the manager's shared list through a view sorted by RegisteredTime. While the
 * window is open, each newly added debug entry arrives through NewLegCollection and is drawn as
 * yellow dashed segments for its paths and blue dots for its nodes, every graphic tagged with the
 * entry's ID. Window commands either toggle one entry's graphics or clear both the overlay and the
 * shared list. Closing the window unsubscribes, clears everything and drops the view, so the next
 * OpenView builds a fresh one.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.General;

namespace BRAVEBEX.Maps.GeometryDebugger
{
	public class GeometryDebuggerVM : QSINotifyPropertyChanged
	{
		private GeometryDebuggerView _geometryDebuggerView;
		private CollectionViewSource _geometryCollectionCvs;
		/// <summary>
		/// Only valid after OpenView has created _geometryCollectionCvs.
		/// </summary>
		public ListCollectionView GeometryCollectionView
			=> (ListCollectionView)_geometryCollectionCvs.View;

		private MapView _mapPanel;
		public MapView MapPanel
		{
			get => _mapPanel;
			set { _mapPanel = value; OnPropertyChanged(nameof(MapPanel)); }
		}

		private GraphicsOverlay _overlay;
		private SimpleLineSymbol _lineSymbol;
		private SimpleMarkerSymbol _nodeSymbol;
		/// <summary>
		/// The two symbols are created once and shared by every graphic drawn later; no map or
		/// overlay exists until OpenView runs.
		/// </summary>
		public GeometryDebuggerVM()
		{
			_lineSymbol = new SimpleLineSymbol
			{
				Width = 2,
				Style = SimpleLineSymbolStyle.ShortDash,
				Color = System.Drawing.Color.Yellow
			};

			_nodeSymbol = new SimpleMarkerSymbol
			{
				Color = System.Drawing.Color.Blue,
				Style = SimpleMarkerSymbolStyle.Circle,
				Size = 5
			};
		}

		public async void OpenView()
		{
			// A second call while the window is open only focuses it instead of creating another.
			if (_geometryDebuggerView == null)
			{
				_geometryCollectionCvs = new CollectionViewSource
				{
					Source = GeometryDebuggerManager.DebugGeometryList,
					IsLiveSortingRequested = true
				};

				// Live sorting re-sorts existing items when their RegisteredTime changes, on top
				// of the ordering applied to new items.
				_geometryCollectionCvs.LiveSortingProperties.Add("RegisteredTime");
				_geometryCollectionCvs.SortDescriptions.Add(new SortDescription("RegisteredTime", ListSortDirection.Ascending));


				_geometryDebuggerView = new GeometryDebuggerView();

				MapPanel = new MapView();

				ArcGISTiledLayer basemapLayer = new ArcGISTiledLayer
				{
					Source = new Uri("https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer"),
					Name = "online"
				};

				// OpenView returns to its caller here and resumes once the layer has loaded.
				await basemapLayer.LoadAsync();

				MapPanel.Map = new Map();
				MapPanel.Map.Basemap = new Basemap();
				MapPanel.Map.Basemap.BaseLayers.Add(basemapLayer);
				_overlay = new GraphicsOverlay
				{
					Id = "GeometryDebugger"
				};
				MapPanel.GraphicsOverlays.Add(_overlay);

				// Only entries added after this subscription are drawn; entries already in the
				// shared list get no graphics.
				GeometryDebuggerManager.NewLegCollection += GenerateGeometryGraphics;

                var toggleVisibilityCommand = new CommandBinding(Command.ShowHideGeometry);
				toggleVisibilityCommand.Executed += CommandShowHideGeometry;
                _geometryDebuggerView.CommandBindings.Add(toggleVisibilityCommand);

                var clearAllCommand = new CommandBinding(Command.ClearAllGeometries);
                clearAllCommand.Executed += CommandClearAllGeometries;
                _geometryDebuggerView.CommandBindings.Add(clearAllCommand);

                _geometryDebuggerView.DataContext = this;

                _geometryDebuggerView.Closed += OnClosed;
                _geometryDebuggerView.Show();
            }
			else
				_geometryDebuggerView.Focus();
		}

        private void CommandShowHideGeometry(object sender, ExecutedRoutedEventArgs e)
        {
            // Matches graphics whose "ID" attribute equals the command parameter, so every segment
            // and node of one entry flips together, each inverting its own visibility.
            var graphics = _overlay.Graphics.Where(x => x.Attributes.Contains(new KeyValuePair<string, object>("ID", e.Parameter)));
            foreach (var graphic in graphics)
                graphic.IsVisible = !graphic.IsVisible;            
        }

        private void CommandClearAllGeometries(object sender, ExecutedRoutedEventArgs e)
        {
            ClearAllGeometries();
        }

        /// <summary>
        /// Clears the drawn graphics first, then the shared list, so one command empties both the
        /// map and the list.
        /// </summary>
        private void ClearAllGeometries()
        {
            RemoveAllGraphics();
            GeometryDebuggerManager.RemoveAllGeometries();
        }

        private void SetBaseMap(string baseMapSource)
        {
            if (MapPanel.Map != null)
                MapPanel.Map.Basemap.BaseLayers.Clear();

            ArcGISTiledLayer basemapLayer = new ArcGISTiledLayer
            {
                Source = new Uri(baseMapSource),
                Name = "online"
            };

            basemapLayer.LoadAsync().Wait();

            MapPanel.Map = new Map();
            MapPanel.Map.Basemap = new Basemap();
            MapPanel.Map.Basemap.BaseLayers.Add(basemapLayer);
        }

        /// <summary>
        /// Runs on whichever thread added the entry to the manager; graphics are built there and
        /// only the overlay insertion goes through the main dispatcher. An entry with 3 paths and 2
        /// nodes yields 5 graphics sharing one ID.
        /// </summary>
        private void GenerateGeometryGraphics(DebugGeometry collection)
		{
			Graphic graphic = null;

				foreach (var path in collection.Paths)
				{
					MapPoint start = new MapPoint(path.Start.Longitude, path.Start.Latitude, SpatialReferences.Wgs84);
					MapPoint end = new MapPoint(path.End.Longitude, path.End.Latitude, SpatialReferences.Wgs84);
					PolylineBuilder polyline = new PolylineBuilder(new MapPoint[] { start, end });

					graphic = new Graphic();
					graphic.Geometry = polyline.ToGeometry();
					graphic.Symbol = _lineSymbol;
					graphic.Attributes.Add("ID", collection.ID);

                    QSDispatcher.MainDispatcher.Invoke(() =>
                    {
                        _overlay.Graphics.Add(graphic);
                    });
                }

            // Leg-only entries reach here with null Nodes, because the manager passes null for
            // them.
            if (collection.Nodes != null)
				foreach (var node in collection.Nodes )
				{
					MapPoint start = new MapPoint(node.Longitude, node.Latitude, SpatialReferences.Wgs84);

					graphic = new Graphic();
					graphic.Geometry = start;
					graphic.Symbol = _nodeSymbol;
					graphic.Attributes.Add("ID", collection.ID);

					QSDispatcher.MainDispatcher.Invoke(() =>
					{
						_overlay.Graphics.Add(graphic);
					});
				}
		}

		private void RemoveGeometryGraphics(string id)
		{

			foreach (var graphic in _overlay.Graphics.Where(
				x => x.Attributes.Contains(new KeyValuePair<string, object>("ID", id))))
			{
				QSDispatcher.MainDispatcher.Invoke(() =>
				{
					_overlay.Graphics.Remove(graphic);
				});
			}
		}

		private void RemoveAllGraphics()
		{
            QSDispatcher.MainDispatcher.Invoke(() =>
            {
                _overlay.Graphics.Clear();
            });
			
		}

		/// <summary>
		/// Handlers and bindings are removed before disposal, and the view reference is cleared
		/// last so the next OpenView takes the create branch.
		/// </summary>
		private void OnClosed(object sender, EventArgs args)
		{
			_geometryDebuggerView.Closed -= OnClosed;
            _geometryDebuggerView.CommandBindings.Clear();
			Dispose();
			_geometryDebuggerView = null;
		}

		/// <summary>
		/// Besides unsubscribing, this empties the manager's shared list too, and detaches the
		/// sorted view from that list.
		/// </summary>
		public void Dispose()
		{
			GeometryDebuggerManager.NewLegCollection -= GenerateGeometryGraphics;
            ClearAllGeometries();

			((ListCollectionView)_geometryCollectionCvs.View).DetachFromSourceCollection();
			_geometryCollectionCvs.Source = null;			
		}
	}

}
