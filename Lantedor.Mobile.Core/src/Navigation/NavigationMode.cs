namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// Represents the different navigation modes when navigating between view models.
/// </summary>
public enum NavigationMode
{
	/// <summary>
	/// Used when backward navigation is occuring.
	/// </summary>
	Back, 

	/// <summary>
	/// Used when a new view model is loaded.
	/// </summary>
	New,

	/// <summary>
	/// Unknown
	/// </summary>
	Unknown
}
