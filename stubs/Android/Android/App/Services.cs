// Stand-in for android.app system services and notification channels (Mono.Android binding): the emulated device
// is never locked; channels are kept by id (creating an existing id changes nothing, as on Android).
using System.Collections.Generic;

namespace Android.App
{
	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,
	}

	public class KeyguardManager : Java.Lang.Object
	{
		public bool IsKeyguardLocked => false;
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }

		public string Id { get; }

		/// <summary>Nothing plays sounds on this device: the setting is accepted.</summary>
		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { }
	}

	public class NotificationChannelGroup : Java.Lang.Object
	{
		public NotificationChannelGroup(string id, string name) { Id = id; }
		public string Id { get; }
	}

	public static class NotificationCategory
	{
		public const string Call = "call";
	}

	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> m_channels = new Dictionary<string, NotificationChannel>();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (m_channels)
				m_channels.TryAdd(channel.Id, channel);
		}
	}
}
