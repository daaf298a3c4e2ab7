// Stand-in for android.app system services and notification channels (Mono.Android binding): the emulated device
// is never locked; channels are kept by id (creating an existing id changes nothing, as on Android); posted
// notifications are kept (newest last) until cancelled, and notifications are enabled.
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
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public Android.Net.Uri Sound { get; private set; }
		public NotificationVisibility LockscreenVisibility { get; set; }

		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { Sound = sound; }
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

		/// <summary>Notifications on the status bar, oldest first.</summary>
		internal static readonly List<(string Tag, int Id, Notification Notification)> Posted = new List<(string, int, Notification)>();

		public bool AreNotificationsEnabled() => true;

		public void Notify(string tag, int id, Notification notification)
		{
			lock (Posted)
			{
				Posted.RemoveAll(p => p.Tag == tag && p.Id == id);
				Posted.Add((tag, id, notification));
			}
			Android.Util.Log.Info("Notification", notification.Title + ": " + notification.Text);
		}

		public void CancelAll()
		{
			lock (Posted)
				Posted.Clear();
		}

		/// <summary>A tap on a posted notification: its content intent starts, an auto-cancel one goes away.</summary>
		internal static void Tap(Notification notification)
		{
			if (notification.AutoCancel)
			{
				lock (Posted)
					Posted.RemoveAll(p => p.Notification == notification);
			}
			notification.ContentIntent?.Send();
		}

		public NotificationChannel GetNotificationChannel(string channelId)
		{
			lock (m_channels)
				return m_channels.TryGetValue(channelId, out var channel) ? channel : null;
		}
	}
}
