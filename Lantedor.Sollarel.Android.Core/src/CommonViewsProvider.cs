using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Sollarel.Android;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Android neutral implementation that given a navigation key, will give you the associated type so you can then create an activity with it.
    /// </summary>
    public class CommonViewsProvider : ICommonViewsProvider
    {
        /// <summary>
        /// Each property maps a shared navigation key to the Android activity or dialog type that
        /// the caller then starts.
        /// </summary>
        public Type AboutDialogType => typeof(About);

        public Type AddBookmarkType => typeof(AddBookmark);

        public Type DebugOptionsPageType => typeof(DebugOptionsActivity);

        public Type DigitalZoomType => typeof(DigitalZoomActivity);

        public Type FullScreenPageType => typeof(FullScreenActivity);

        /// <summary>
        /// The NavigationHook names this the Home target, which resolves to MainActivity.
        /// </summary>
        [NavigationHook(Name = "Home")]
        public Type LogicalViewPageType => typeof(MainActivity);

        public Type LoginPageType => typeof(LoginActivity);

        public Type NotificationsPageType => typeof(CameraNotificationSettingsActivity);

        public Type OldPlaybackSeekType => typeof(OldPlaybackSeek);

        public Type PlaybackSeekType => typeof(PlaybackSeek);

        public Type PtzModePageType => typeof(PtzModeActivity);

        public Type SettingsPageType => typeof(SettingsActivity);
    }
}
