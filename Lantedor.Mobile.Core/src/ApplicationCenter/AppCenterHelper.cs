/*
 * Starts App Center crash reporting with one id per platform, then exposes its enabled flag and
 * manual error reports as static calls.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace Lantedor.Mobile.Core.ApplicationCenter;

public static class AppCenterHelper
{
    public static void Initialize(string iOSAppCenterId, string androidAppCenterId)
    {
        AppCenter.Start($"ios={iOSAppCenterId};android={androidAppCenterId}", typeof(Crashes));
    }

    public static bool IsEnabled()
    {
        // Blocks the calling thread until the asynchronous check completes.
        return Crashes.IsEnabledAsync().Result;
    }

    public static void TrackError(Exception exception, Dictionary<string, string> messages)
    {
        Crashes.TrackError(exception, messages);
    }
}
