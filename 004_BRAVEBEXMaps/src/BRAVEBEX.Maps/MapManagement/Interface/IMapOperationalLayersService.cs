using Esri.ArcGISRuntime.Mapping;

namespace BRAVEBEX.Maps.MapManagement.Interface
{
	/// <summary>
	/// Manages operational layers of the map and the scene.
	/// </summary>
	public interface IMapOperationalLayersService
	{
		/// <summary>
		/// Adds operational layers to the map and the scene.
		/// </summary>
		void AddOperationalLayer(Layer mapLayer, Layer sceneLayer);
		/// <summary>
		/// Removes operational layers from the map and the scene.
		/// </summary>
		void RemoveOperationalLayer(Layer mapLayer, Layer sceneLayer);
	}
}
