/*
 * Stores and looks up camera tile view models in an IObjectRelay under string keys. A key is a
 * live or playback prefix followed by the camera Guid as 32 lowercase hex digits, for example
 * "LiveCameraTileViewModel_" plus those digits. Registration picks the prefix from the view
 * model's IsLive flag, and each Retrieve method rebuilds the key from a camera id, so a lookup
 * finds a registration only when both the prefix and the Guid match.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.ScMobile.Core.ViewModels;
    using System;

    public static class ObjectRelayHelper
    {
        #region Private Fields

        private const string PrefixLive = "LiveCameraTileViewModel_";
        private const string PrefixPlayback = "PlaybackCameraTileViewModel_";

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// A null view model is ignored; the time to live defaults to 15 seconds and is passed to
        /// the relay unchanged.
        /// </summary>
        public static void RegisterCameraTileViewModel(this IObjectRelay that, CameraTileViewModel vm, int timeToLiveSeconds = 15)
        {
            if (vm == null)
                return;

            var key = string.Empty;
            if (vm.IsLive)
                key = PrefixLive + vm.Camera.Guid.ToString("N").ToLowerInvariant();
            else
                key = PrefixPlayback + vm.Camera.Guid.ToString("N").ToLowerInvariant();

            // Every registration uses CameraTileViewModel as the type argument, whichever subclass
            // vm is.
            that.Register<CameraTileViewModel>(key, vm, timeToLiveSeconds);
        }

        public static void RegisterLiveCameraTileViewModel(this IObjectRelay that, LiveCameraTileViewModel vm, int timeToLiveSeconds = 15)
        {
            that.RegisterCameraTileViewModel(vm, timeToLiveSeconds);
        }

        public static void RegisterPlaybackCameraTileViewModel(this IObjectRelay that, PlaybackCameraTileViewModel vm, int timeToLiveSeconds = 15)
        {
            that.RegisterCameraTileViewModel(vm, timeToLiveSeconds);
        }

        public static LiveCameraTileViewModel RetrieveLiveCameraTileViewModel(this IObjectRelay that, Guid cameraId)
        {
            var key = PrefixLive + cameraId.ToString("N").ToLowerInvariant();
            return that.Retrieve<LiveCameraTileViewModel>(key);
        }

        /// <summary>
        /// Builds the same live key as RetrieveLiveCameraTileViewModel but requests a
        /// LiveOverviewViewModel.
        /// </summary>
        public static LiveOverviewViewModel RetrieveLiveTileOverviewViewModel(this IObjectRelay that, Guid cameraId)
        {
            var key = PrefixLive + cameraId.ToString("N").ToLowerInvariant();
            return that.Retrieve<LiveOverviewViewModel>(key);
        }

        public static PlaybackCameraTileViewModel RetrievePlaybackCameraTileViewModel(this IObjectRelay that, Guid cameraId)
        {
            var key = PrefixPlayback + cameraId.ToString("N").ToLowerInvariant();
            return that.Retrieve<PlaybackCameraTileViewModel>(key);
        }

        #endregion Public Methods
    }
}
