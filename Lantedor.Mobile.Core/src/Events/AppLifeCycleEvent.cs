using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.Events
{
    /// <summary>
    /// Event fired when application lifecycle changes
    /// </summary>
    public class AppLifeCycleEvent : BroadcastEvent<AppLifeCycleStep>
    {
    }
}
