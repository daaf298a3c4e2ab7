using Android.App;
using Android.Content;
using Android.Net;
using Lantedor.Mobile.Core.Network;

namespace Lantedor.Mobile.Core.Android.Network
{
	/// <summary>
	/// Network reachability from the Android connectivity service: the active network, and whether its type is
	/// among the allowed ones.
	/// </summary>
	public class DefaultNetworkReachability : INetworkReachability
	{
		public NetworkReachabilityState GetState(NetworkTypes allowedNetworks)
		{
			var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
			var activeNetwork = connectivityManager.ActiveNetworkInfo;

			// With no active network, or one that is not connected, the type is never checked.
			if (activeNetwork == null || !activeNetwork.IsConnected)
			{
				return NetworkReachabilityState.NotAvailable;
			}

			// allowedNetworks is a set of flags: a connected network whose type is not in it gives
			// BlockedByUser, and None blocks every type.
			return (allowedNetworks & ToNetworkType(activeNetwork.Type)) != NetworkTypes.None
				? NetworkReachabilityState.Ok
				: NetworkReachabilityState.BlockedByUser;
		}

		private static NetworkTypes ToNetworkType(ConnectivityType type)
		{
			switch (type)
			{
				case ConnectivityType.Wifi:
					return NetworkTypes.Wifi;
				case ConnectivityType.Ethernet:
					return NetworkTypes.Ethernet;
				// Bluetooth and WiMAX both count as Tethered.
				case ConnectivityType.Bluetooth:
				case ConnectivityType.Wimax:
					return NetworkTypes.Tethered;
				default:
					// Every other type, including mobile and unlisted ones, counts as Cellular and
					// is allowed only when Cellular is.
					return NetworkTypes.Cellular;
			}
		}
	}
}
