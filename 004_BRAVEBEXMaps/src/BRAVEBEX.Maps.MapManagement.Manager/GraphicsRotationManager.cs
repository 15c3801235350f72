/*
 * Pushes a new map rotation to image and user-control graphic models that observe it, and skips
 * the loop when the rotation equals the last one stored. That stored value starts at 0, so a first
 * call with 0 changes nothing.
 */
using BRAVEBEX.Maps.Abstractions.Graphics;

namespace BRAVEBEX.Maps.MapManagement.Manager
{
	class GraphicsRotationManager
	{
		private double _currentMapRotation;

		public void UpdateRotation(QSGraphicModel[] graphicModels, double mapRotation)
		{
			if (_currentMapRotation != mapRotation)
			{
				_currentMapRotation = mapRotation;
				foreach (var qsGraphic in graphicModels)
				{
					if (qsGraphic is ImageGraphicModel imageModel && imageModel.IsMapRotationObserved == true)
						imageModel.MapRotation = _currentMapRotation;
					if (qsGraphic is UserControlGraphicModel controlModel && controlModel.IsMapRotationObserved == true)
						controlModel.MapRotation = _currentMapRotation;
				}
			}
		}
	}
}
