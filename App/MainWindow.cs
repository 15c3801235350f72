/*
 * Lays out the main window in code as a two-column grid. The first column takes the remaining
 * width and holds the map view, with the tool view over its bottom-left corner and a button row
 * over its top-left corner. The second column is sized to its content and holds the 380-wide
 * action tabs. The views get their view models later through SetViewModels, and AddButton adds
 * buttons one by one to the row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BRAVEBEX.Definitions.WindowProxy;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using BRAVEBEX.Maps.MapManagement.Views;

namespace BRAVEBEX.App
{
    /// <summary>The map or scene (MapAccessView) with the map tools over it and the map action tabs on the right.</summary>
    internal class MainWindow : Window, IMainWindow
    {
        private readonly MapAccessView _mapAccess = new();
        private readonly MapToolsView _mapTools = new() { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left };
        private readonly StackPanel _buttons = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left };

        public MapActionTabsView MapActionTabs { get; } = new() { Width = 380 };

        public MainWindow()
        {
            Title = "BRAVEBEX Maps";
            Width = 1280;
            Height = 800;

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Children without Grid.SetColumn stay in column 0, so these three overlap, and the
            // later ones are drawn over the map.
            grid.Children.Add(_mapAccess);
            grid.Children.Add(_mapTools);
            grid.Children.Add(_buttons);
            Grid.SetColumn(MapActionTabs, 1);
            grid.Children.Add(MapActionTabs);
            Content = grid;
        }

        public void SetViewModels(MapAccessVM mapAccessVM, MapActionTabsVM mapActionTabsVM, MapToolsVM mapToolsVM)
        {
            _mapAccess.DataContext = mapAccessVM;
            MapActionTabs.DataContext = mapActionTabsVM;
            _mapTools.DataContext = mapToolsVM;
        }

        /// <summary>Adds a button to the row over the map's top left corner.</summary>
        public void AddButton(string text, Action onClick)
        {
            var button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(6, 2, 6, 2) };
            // Each click calls onClick with no arguments.
            button.Click += (_, _) => onClick();
            _buttons.Children.Add(button);
        }
    }
}
