namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// Interface for tracking rotation on a visual element.
/// </summary>
public interface IRotateAware 
{
	/// <summary>
	/// Does the element support landscape orientation.
	/// </summary>
	bool SupportsLandscape { get; }
}
