// Stand-in for android.media (Mono.Android binding) and android.net.Uri: the emulated device has no speaker; audio
// routing state is kept, sounds are logged.
namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		public static Uri Parse(string uriString) => new StringUri(uriString);
		public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

		sealed class StringUri : Uri
		{
			readonly string m_value;
			public StringUri(string value) { m_value = value; }
			public override string ToString() => m_value;
		}
	}
}

namespace Android.Media
{
	public enum Mode
	{
		Normal = 0,
		Ringtone = 1,
		InCall = 2,
		InCommunication = 3,
	}

	public enum AudioUsageKind
	{
		NotificationRingtone = 6,
	}

	public enum AudioContentType
	{
		Sonification = 4,
	}

	public enum AudioFlags
	{
		AudibilityEnforced = 1,
	}

	public enum RingtoneType
	{
		Ringtone = 1,
		Notification = 2,
		Alarm = 4,
	}

	public class AudioManager : Java.Lang.Object
	{
		public Mode Mode { get; set; }
		public bool SpeakerphoneOn { get; set; }
	}

	public sealed class AudioAttributes : Java.Lang.Object
	{
		AudioAttributes() { }

		public sealed class Builder : Java.Lang.Object
		{
			public Builder SetUsage(AudioUsageKind usage) => this;
			public Builder SetContentType(AudioContentType contentType) => this;
			public Builder SetFlags(AudioFlags flags) => this;
			public AudioAttributes Build() => new AudioAttributes();
		}
	}

	public class Ringtone : Java.Lang.Object
	{
		readonly Android.Net.Uri m_uri;
		internal Ringtone(Android.Net.Uri uri) { m_uri = uri; }
		public void Play() => Android.Util.Log.Info("Ringtone", "play " + m_uri);
	}

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type)
		{
			var name = type == RingtoneType.Ringtone ? "ringtone" : type == RingtoneType.Alarm ? "alarm_alert" : "notification_sound";
			return Android.Net.Uri.Parse("content://settings/system/" + name);
		}

		public static Ringtone GetRingtone(Android.Content.Context context, Android.Net.Uri ringtoneUri) => new Ringtone(ringtoneUri);
	}
}

namespace Android.Media
{
	/// <summary>Stand-in for android.media.MediaScannerConnection: the scanned files are kept (no media library here).</summary>
	public class MediaScannerConnection : Java.Lang.Object
	{
		internal static readonly System.Collections.Generic.List<string> Scanned = new System.Collections.Generic.List<string>();

		public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}

		public static void ScanFile(Android.Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
		{
			lock (Scanned)
				Scanned.AddRange(paths);
			// The callback runs at once on the calling thread with a file URI; Android calls it
			// later, from the scanner.
			foreach (var path in paths)
				callback?.OnScanCompleted(path, Android.Net.Uri.Parse("file://" + path));
		}
	}
}
