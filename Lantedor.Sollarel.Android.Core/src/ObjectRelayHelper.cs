/*
 * Extension methods that store camera tile view models in an IObjectRelay and fetch them again by
 * camera Guid. Each key is a live or playback prefix followed by the Guid in 32-digit lowercase
 * form. Registering and retrieving for the same camera and mode therefore use the same key.
 */
namespace Lantedor.Sollarel.Android.Core
{
	using System;
	using Mobile.Core.ViewModels.CameraTile;

	/// <summary>
	/// This class adds some strongly typed helper methods to IObjectRelay
	/// </summary>
	public static class ObjectRelayHelper
	{
		private const string PrefixLive = "LiveCameraTileViewModel_";
		private const string PrefixPlayback = "PlaybackCameraTileViewModel_";

		public static void RegisterCameraTileViewModel(this IObjectRelay that, CameraTileViewModel vm,
			int timeToLiveSeconds = 15)
		{
			// A null view model is ignored and nothing is registered.
			if (vm == null)
				return;

			string strKey = string.Empty;

			if (vm.IsLive)
			{
				// For example, Guid 0f8fad5b-d9cb-469f-a165-70867728950e gives
				// LiveCameraTileViewModel_0f8fad5bd9cb469fa16570867728950e, because the "N" format
				// drops the hyphens.
				strKey = PrefixLive + vm.Camera.Guid.ToString("N").ToLowerInvariant();
			}
			else
			{
				strKey = PrefixPlayback + vm.Camera.Guid.ToString("N").ToLowerInvariant();
			}

			// The time to live defaults to 15 seconds and is passed unchanged to the relay.
			that.Register(strKey, vm, timeToLiveSeconds);
		}
        
		public static void RegisterLiveCameraTileViewModel(this IObjectRelay that, LiveCameraTileViewModel vm,
			int timeToLiveSeconds = 15)
		{
			// Both typed wrappers only forward here, so the prefix comes from vm.IsLive and not
			// from which wrapper was called.
			RegisterCameraTileViewModel(that, vm, timeToLiveSeconds);
		}

		public static void RegisterPlaybackCameraTileViewModel(this IObjectRelay that, PlaybackCameraTileViewModel vm,
			int timeToLiveSeconds = 15)
		{
			RegisterCameraTileViewModel(that, vm, timeToLiveSeconds);
		}

		public static LiveCameraTileViewModel RetrieveLiveCameraTileViewModel(this IObjectRelay that, Guid cameraId)
		{
			string strKey = PrefixLive + cameraId.ToString("N").ToLowerInvariant();
			return that.Retrieve<LiveCameraTileViewModel>(strKey);
		}
		
		public static LiveOverviewViewModel RetrieveLiveTileOverviewViewModel(this IObjectRelay that, Guid cameraId)
		{
			// This is the same live key that RetrieveLiveCameraTileViewModel uses, only requested
			// as a different type.
			string strKey = PrefixLive + cameraId.ToString("N").ToLowerInvariant();
			return that.Retrieve<LiveOverviewViewModel>(strKey);
		}

		public static PlaybackCameraTileViewModel RetrievePlaybackCameraTileViewModel(this IObjectRelay that, Guid cameraId)
		{
			string strKey = PrefixPlayback + cameraId.ToString("N").ToLowerInvariant();
			return that.Retrieve<PlaybackCameraTileViewModel>(strKey);
		}
	}
}
