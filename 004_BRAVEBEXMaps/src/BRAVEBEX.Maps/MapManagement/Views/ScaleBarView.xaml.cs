using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for ScaleBarView.xaml
	/// </summary>
	public partial class ScaleBarView : UserControl
	{
		/// <summary>
		/// Only loads the XAML; the scale bar has no code-behind logic.
		/// </summary>
		public ScaleBarView()
		{
			InitializeComponent();
		}
	}
}
