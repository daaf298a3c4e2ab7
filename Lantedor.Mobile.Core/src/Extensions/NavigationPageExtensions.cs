using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Provides extension methods for the <see cref="NavigationPage"/> class.
/// </summary>
public static class NavigationPageExtensions
{
    /// <summary>
    /// Returns the top-most page displayed in the navigation hierarchy. If a modal page is active,
    /// the current page of that modal navigation stack is returned; otherwise, the current page of the
    /// root navigation page is used.
    /// </summary>
    /// <param name="rootNavigationPage">The root <see cref="NavigationPage"/> instance from which to retrieve the current page context.</param>
    /// <returns>The <see cref="Page"/> instance that represents the currently visible page in the navigation stack.</returns>
    public static Page TopCurrentPage(this NavigationPage rootNavigationPage)
    {
        // The last entry is the top of the modal stack.
        var modalPage = rootNavigationPage.Navigation.ModalStack.LastOrDefault();
        if (modalPage is not null)
        {
            // A modal NavigationPage is unwrapped one level only. A nested NavigationPage inside
            // it is returned as is.
            return GetCurrentPageFromNavigation(modalPage);
        }

        // Without a modal, only the root's current page is used, with no deeper unwrapping.
        return rootNavigationPage.CurrentPage;
    }

    private static Page GetCurrentPageFromNavigation(Page page)
    {
        if (page is NavigationPage navigationPage)
        {
            return navigationPage.CurrentPage;
        }

        return page;
    }
}
