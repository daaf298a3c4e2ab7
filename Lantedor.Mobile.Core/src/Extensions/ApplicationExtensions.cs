/*
 * Finds the page on screen: it starts from the main page, uses a flyout's detail page instead,
 * then takes the top modal page or, if there is none, the top navigation page, and unwraps a
 * NavigationPage to its current page.
 */
using System.Linq;

using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for <see cref="Application"/>
/// </summary>
public static class ApplicationExtensions
{
    public static Page GetCurrentPage(this Application app)
    {
        Page currentPage;

        var page = app.MainPage;

        if (page is FlyoutPage flyoutPage)
        {
            page = flyoutPage.Detail;
        }

        var navigation = page.Navigation;
        // Modal pages cover the navigation stack, so they are checked first.
        if (navigation.ModalStack.Count > 0)
        {
            currentPage = navigation.ModalStack.LastOrDefault();
            if (currentPage is NavigationPage navigationPage)
            {
                currentPage = navigationPage.CurrentPage;
            }
        }
        else
        {
            currentPage = navigation.NavigationStack.LastOrDefault();
            if (currentPage is NavigationPage navigationPage)
            {
                currentPage = navigationPage.CurrentPage;
            }
        }

        return currentPage;
    }
}
