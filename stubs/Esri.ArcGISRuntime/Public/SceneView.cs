// Plain stand-in for the ArcGIS Runtime API (Esri.ArcGISRuntime.UI.Controls.SceneView): the 3D view over 005's GeoView; it keeps its scene and camera and draws nothing.
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using RuntimeCoreNet.GeneratedWrappers;

namespace Esri.ArcGISRuntime.UI.Controls
{
    public partial class SceneView : GeoView
    {
        private readonly CoreSceneView _coreSceneView;

        public SceneView() : this(new CoreSceneView()) { }
        private SceneView(CoreSceneView coreSceneView) : base(coreSceneView) { _coreSceneView = coreSceneView; }

        public Scene Scene { get; set; }
        public Camera Camera { get; private set; }
        public AtmosphereEffect AtmosphereEffect { get; set; }
        public SceneViewInteractionOptions InteractionOptions { get; set; } = new SceneViewInteractionOptions();

        public void SetViewpointCamera(Camera camera) => Camera = camera;
        public Task<bool> SetViewpointCameraAsync(Camera camera) { Camera = camera; return Task.FromResult(true); }
        public override void CancelSetViewpointOperations() => DeviceInteractionHandler?.CancelFlick();

        /// <summary>
        /// Every location is reported as NotOnScreen with a NaN point, whereas the real view
        /// projects it to screen coordinates.
        /// </summary>
        public Point LocationToScreen(MapPoint location, out LocationVisibility visibility)
        {
            visibility = LocationVisibility.NotOnScreen;
            return new Point(double.NaN, double.NaN);
        }

        /// <summary>
        /// This always gives null, even for points over the surface.
        /// </summary>
        public MapPoint ScreenToBaseSurface(Point screenPoint) => null;

        internal override void ResizeCoreView(int width, int height) => _coreSceneView.Resize(width, height);
        internal override Size GetCoreViewSize() => new Size(_coreSceneView.Width, _coreSceneView.Height);
        internal override Layer FindLayerByCoreLayer(CoreLayer coreLayer) =>
            coreLayer == null ? null : Scene?.OperationalLayers.Concat(Scene.Basemap?.BaseLayers ?? Enumerable.Empty<Layer>()).FirstOrDefault(l => l.CoreLayer?.InstanceId == coreLayer.InstanceId);
    }
}
