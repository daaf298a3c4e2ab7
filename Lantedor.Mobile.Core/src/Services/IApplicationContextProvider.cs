using Android.App;
using Android.Content;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IApplicationContextProvider
    {
        /// <summary>
        /// Both may be null; use GetActivityAsync to wait briefly for an activity instead of
        /// failing on null.
        /// </summary>
        Activity? Activity { get; }
        Context? ApplicationContext { get; }

        /// <summary>
        /// Get the current activity. 
        /// If the current activity is null, It will attempt to wait for it for some time.
        /// </summary>
        Task<Activity?> GetActivityAsync();

        /// <summary>
        /// Get the currently focused activity.
        /// This is menat for when having multiple activity on the screen at the same time and only one has the focus.
        /// If no focused activity can be found, It will attempt to retreive the current activity.
        /// </summary>
        Task<Activity?> GetFocusedActivityAsync();
    }
}
