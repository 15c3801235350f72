/*
 * When the user releases the mouse on the brightness, contrast, gamma or angle slider,
 * re-evaluates whether the matching reset command can run.
 */
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for MapSettingsView.xaml
	/// </summary>
	public partial class MapSettingsView : UserControl
	{
		public MapSettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs on mouse release, so the reset command's enabled state is re-checked after a drag
		/// ends, not during it.
		/// </summary>
		private void OnBrightnessSliderMouseUp(Object sender, MouseButtonEventArgs e)
		{
			// Nothing happens unless the DataContext is a MapSettingsVM; each slider handler
			// repeats this check.
			if(DataContext is MapSettingsVM model)
				model.ResetBrightnessCommand.RaiseCanExecuteChanged();
		}

		private void OnContrastSliderMouseUp(Object sender, MouseButtonEventArgs e)
		{
			if(DataContext is MapSettingsVM model)
				model.ResetContrastCommand.RaiseCanExecuteChanged();
		}

		private void OnGammaSliderMouseUp(Object sender, MouseButtonEventArgs e)
		{
			if(DataContext is MapSettingsVM model)
				model.ResetGammaCommand.RaiseCanExecuteChanged();
		}

		private void OnAngleSliderMouseUp(Object sender, MouseButtonEventArgs e)
		{
			if(DataContext is MapSettingsVM model)
				model.ResetAngleCommand.RaiseCanExecuteChanged();
		}
	}
}
