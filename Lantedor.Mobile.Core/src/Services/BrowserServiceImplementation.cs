/*
 * Opens a URI through the MAUI Browser API, using the system-preferred browser with its title
 * hidden, and returns the platform's task unchanged.
 */
using Microsoft.Maui.ApplicationModel;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class BrowserServiceImplementation : IBrowserServiceImplementation
    {
        public Task OpenUriAsync(Uri uri)
        {
            return Browser.OpenAsync(uri, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Hide
            });
        }
    }
}
