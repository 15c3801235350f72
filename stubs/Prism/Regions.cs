// Small working replacement for Prism's navigation callbacks (Prism.Regions), written from BRAVEBEX.Maps' callers.
namespace Prism.Regions
{
	/// <summary>
	/// Empty here; Prism's carries Uri and Parameters.
	/// </summary>
	public class NavigationContext
	{
	}

	public interface INavigationAware
	{
		void OnNavigatedTo(NavigationContext navigationContext);
		bool IsNavigationTarget(NavigationContext navigationContext);
		void OnNavigatedFrom(NavigationContext navigationContext);
	}
}
