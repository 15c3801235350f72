using GenericViews.Tools;

namespace BRAVEBEX.Maps.Abstractions
{
    /// <summary>Shows or hides the operation layer (the tools over the map), each call flipping it.</summary>
    public class OperationLayerNavigator : IOperationLayerNavigator
    {
        private readonly IToggleTool _operationLayer;
        /// <summary>
        /// Starts true, so the first call passes false and hides the layer.
        /// </summary>
        private bool _isShown = true;

        public OperationLayerNavigator(IToggleTool operationLayer)
        {
            _operationLayer = operationLayer;
        }

        public void ToggleOperationLayer()
        {
            // Flipped before the call, so Toggle always receives the new state.
            _isShown = !_isShown;
            _operationLayer.Toggle(_isShown);
        }
    }
}
