using System.Windows;

namespace GenericViews.Tools
{
    /// <summary>A tool shown as a UI element: toggling it on shows the element, off collapses it.</summary>
    public class ToggleTool : IToggleTool
    {
        private readonly UIElement _element;

        public ToggleTool(UIElement element)
        {
            _element = element;
        }

        public void Toggle(bool isOn)
        {
            _element.Visibility = isOn ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class ToolsAccessor : IToolsAccessor
    {
        public ToolsAccessor(IToggleTool mapActionsTool)
        {
            MapActionsTool = mapActionsTool;
        }

        public IToggleTool MapActionsTool { get; }
    }
}
