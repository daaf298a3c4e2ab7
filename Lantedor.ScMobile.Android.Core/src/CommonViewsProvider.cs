/*
 * Maps each view role required by ICommonViewsProvider to a fixed class from this Android project.
 * Each property is an expression-bodied getter that returns a typeof result, so the provider holds
 * no state and creates no instances. Callers receive only the Type.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using System;

    using Lantedor.ScMobile.Android.Core.Dialogs;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// Represents an object that is capable of providing the views for cross-platform processes.
    /// </summary>
    public class CommonViewsProvider : ICommonViewsProvider
    {
        public Type AboutDialogType=>typeof(About);

        public Type AddBookmarkType=>typeof(AddBookmark);

        public Type ConnectionRenameType=>typeof(ConnectionRename);

        public Type DebugOptionsPageType=>typeof(DebugOptionsActivity);

        public Type DigitalZoomType=>typeof(DigitalZoomActivity);

        public Type ErrorPageType=>typeof(ErrorPageActivity);

        public Type FullScreenType=>typeof(FullScreenActivity);

        public Type LogicalViewFragmentType=>typeof(LogicalViewFragment);

        public Type LoginPageType=>typeof(LoginActivity);

        public Type MainPageType=>typeof(MainActivity);

        public Type OldPlaybackSeekType=>typeof(OldPlaybackSeek);

        /// <summary>
        /// This and OldPlaybackSeekType are separate properties, each returning its own class.
        /// </summary>
        public Type PlaybackSeekType=>typeof(PlaybackSeek);

        public Type PtzModeActivityType=>typeof(PtzModeActivity);

        public Type RenameLayoutType=>typeof(RenameLayout);

        public Type SaveLayoutType=>typeof(SaveLayout);

        /// <summary>
        /// Swapping a class here changes the type returned to every consumer of this role.
        /// </summary>
        public Type SettingsPageType=>typeof(SettingsActivity);
    }
}
