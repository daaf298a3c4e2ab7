namespace Lantedor.Mobile.Core.Navigation;

/// <summary>
/// Forwards the navigation life cycle of pages to every registered INavigationPageLifeCycleDelegate.
/// </summary>
public interface INavigationPageLifeCycleService : INavigationPageLifeCycleDelegate
{
}
