/*
 * Code-behind that only loads the PanToView XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	public partial class PanToView : UserControl
	{
		public PanToView()
		{
			InitializeComponent();
		}
	}
}
