/*
 * Reads the current activity and application context from MAUI's Platform. It can also wait for an
 * activity, or for one that is usable on screen.
 */
using Android.App;
using Android.Content;
using Microsoft.Maui.ApplicationModel;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal class ApplicationContextProvider : IApplicationContextProvider
{
    /// <inheritdoc/>
    public Activity? Activity => Platform.CurrentActivity;

    /// <inheritdoc/>
    public Context? ApplicationContext => Platform.AppContext;

    /// <inheritdoc/>
    public async Task<Activity> GetActivityAsync()
    {
        return await Platform.WaitForActivityAsync();
    }

    /// <inheritdoc/>
    public async Task<Activity> GetFocusedActivityAsync()
    {
        Activity activity;
        // A fresh activity is fetched on every pass, and the loop polls every 50 ms until one has
        // window focus and is neither finishing nor destroyed. There is no timeout.
        while (!(activity = await GetActivityAsync()).HasWindowFocus || activity.IsFinishing || activity.IsDestroyed)
        {
            await Task.Delay(50);
        }

        return activity;
    }
}
