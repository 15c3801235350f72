/*
 * Keeps a 2D map view and a 3D scene view on the same place by copying the center-and-scale
 * viewpoint of whichever view moves onto the other. Both views are optional at construction. Flick
 * is turned off on both views, and magnifier and rotation are also turned off on the map.
 */
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using log4net;
using System;

namespace BRAVEBEX.Maps.Manager
{
    public class ViewpointSynchronizer
    {
		#region Private Properties
		private MapView mapView { get; set; }
		private SceneView sceneView { get; set; }

		#endregion Private Properties		

		#region Public Constructor
		public ViewpointSynchronizer(MapView mapView, SceneView sceneView)
        {
			if (mapView != null)
			{
				this.mapView = mapView;
				this.mapView.InteractionOptions = new MapViewInteractionOptions
				{
					IsFlickEnabled = false,
					IsMagnifierEnabled = false,
					IsRotateEnabled = false
				};
				this.mapView.ViewpointChanged += OnViewpointChanged;
				this.mapView.NavigationCompleted += OnNavigationComplete;
			}

			if (sceneView != null)
			{
				this.sceneView = sceneView;
				this.sceneView.InteractionOptions = new SceneViewInteractionOptions
				{
					IsFlickEnabled = false,
				};
				this.sceneView.ViewpointChanged += OnViewpointChanged;
				this.sceneView.NavigationCompleted += OnNavigationComplete;
			}

		}

		#endregion Public Constructor

		#region Event Handlers
		/// <summary>
		/// When a navigation finishes, the sender's final viewpoint is pushed to the other view, so
		/// both settle on the same end position. Any sender that is not a MapView is treated as the
		/// scene view.
		/// </summary>
		private void OnNavigationComplete(object sender, EventArgs eventArgs)
		{
			var synchedView = (GeoView)sender;
			GeoView targetView;
			if (synchedView is MapView)
				targetView = sceneView;
			else
				targetView = mapView;

			targetView.SetViewpoint(synchedView.GetCurrentViewpoint(ViewpointType.CenterAndScale));
		}

		/// <summary>
		/// Only changes made while the sender is navigating are mirrored. A sender that is not a
		/// MapView is treated as the scene view, whose viewpoint is then copied to the map.
		/// </summary>
		private void OnViewpointChanged(object sender, EventArgs e)
		{
			//MapView or SceneView at this point
			if ((sender as GeoView).IsNavigating)
			{

				if (sender is MapView)
				{
					var elevationViewpoint = mapView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
					sceneView.SetViewpoint(elevationViewpoint);
				}
				else
				{
					Viewpoint mapViewpoint = sceneView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
					mapView.SetViewpoint(mapViewpoint);
				}
			}

		}
		#endregion Event Handlers

		protected static readonly ILog log = LogManager.GetLogger(typeof(ViewpointSynchronizer));
	}
}
