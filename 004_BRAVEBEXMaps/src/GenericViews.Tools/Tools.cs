using BRAVEBEX.Definitions.General;

namespace GenericViews.Tools
{
    /// <summary>A tool that can be shown or hidden.</summary>
    public interface IToggleTool
    {
        void Toggle(bool isOn);
    }

    public interface IToolsAccessor
    {
        IToggleTool MapActionsTool { get; }
    }

    /// <summary>View model of the panel that holds the map tools.</summary>
    public class ToolsPanelVM : QSINotifyPropertyChanged
    {
    }
}
