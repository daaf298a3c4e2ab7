// Stand-in for android.net.ConnectivityManager / NetworkInfo (Mono.Android binding): the emulated device is on a
// connected Wi-Fi network.
namespace Android.Net
{
	public enum ConnectivityType
	{
		Mobile = 0,
		Wifi = 1,
		Wimax = 6,
		Bluetooth = 7,
		Ethernet = 9,
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(ConnectivityType type, bool connected)
		{
			Type = type;
			IsConnected = connected;
		}

		public ConnectivityType Type { get; }
		public bool IsConnected { get; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo(ConnectivityType.Wifi, true);
	}
}
