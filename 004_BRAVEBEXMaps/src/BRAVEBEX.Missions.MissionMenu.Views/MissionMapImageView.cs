/*
 * Builds in code a white, grey-bordered, rounded card whose centred, wrapping text is bound to the
 * Name of its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BRAVEBEX.Missions.MissionMenu.Views
{
    /// <summary>Card for a PreviewableMission (its DataContext) drawn on the mission-selection map.</summary>
    public class MissionMapImageView : UserControl
    {
        public MissionMapImageView()
        {
            var name = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4)
            };
            // Binds by path alone, so the text stays empty until a DataContext with a Name
            // property is set.
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            Content = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.DimGray,
                BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(4),
                Child = name
            };
        }
    }
}
