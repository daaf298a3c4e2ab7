// Stand-in for android.content.Intent / ComponentName / BroadcastReceiver (Mono.Android binding).
using System;
using Android.OS;

namespace Android.Content
{
	public sealed class ComponentName : Java.Lang.Object, IParcelable
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		/// <summary>
		/// The class name is the .NET full type name, while Mono.Android gives the type's Java
		/// class name.
		/// </summary>
		public ComponentName(Context context, Type type) : this(context?.PackageName, type.FullName) { }
		public ComponentName(Context context, string cls) : this(context?.PackageName, cls) { }

		public string PackageName { get; }
		public string ClassName { get; }

		public override bool Equals(object obj) => obj is ComponentName other && other.PackageName == PackageName && other.ClassName == ClassName;
		public override int GetHashCode() => HashCode.Combine(PackageName, ClassName);
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		Bundle m_extras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); ComponentType = type; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		/// <summary>The activity class itself when the intent was made from a type (no class-name lookup needed).</summary>
		internal Type ComponentType { get; }
		public ActivityFlags Flags { get; set; }
		public string Type { get; set; }
		public Android.Net.Uri Data { get; set; }

		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetAction(string action) { Action = action; return this; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Put(ExtraIntent, target);
			chooser.Put(ExtraTitle, title);
			return chooser;
		}

		object GetExtra(string name) => m_extras == null ? null : m_extras.GetValueInternal(name);
		public Bundle GetBundleExtra(string name) => GetExtra(name) as Bundle;
		public IParcelable GetParcelableExtra(string name) => GetExtra(name) as IParcelable;
		public string Package { get; private set; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public string GetStringExtra(string name) => GetExtra(name) as string ?? (GetExtra(name) as Java.Lang.ICharSequence)?.ToString();
		public string GetCharSequenceExtra(string name) => GetStringExtra(name);
		public int GetIntExtra(string name, int defaultValue) => GetExtra(name) is int i ? i : defaultValue;
		public long GetLongExtra(string name, long defaultValue) => GetExtra(name) is long l ? l : defaultValue;
		public bool GetBooleanExtra(string name, bool defaultValue) => GetExtra(name) is bool b ? b : defaultValue;
		public bool HasExtra(string name) => m_extras != null && m_extras.ContainsKey(name);
		public Intent PutExtra(string name, long value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		public Intent PutExtra(string name, Java.Lang.ICharSequence value) => Put(name, value);
		public Intent PutExtra(string name, IParcelable value) => Put(name, value);
		public Intent PutExtra(string name, Bundle value) => Put(name, value);
		public Intent PutExtras(Bundle extras) { foreach (var key in extras.KeySet()) Put(key, extras.GetValueInternal(key)); return this; }
		public Intent PutParcelableArrayListExtra(string name, System.Collections.Generic.IList<IParcelable> value) => Put(name, value);

		public string Action { get; set; }
		public ComponentName Component { get; set; }

		/// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
		public Bundle Extras => m_extras == null ? null : new Bundle(m_extras);

		Intent Put(string name, object value)
		{
			(m_extras ??= new Bundle()).PutValue(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		MultipleTask = 0x8000000,
		ClearTop = 0x4000000,
		ForwardResult = 0x2000000,
		NoAnimation = 0x10000,
		ReorderToFront = 0x20000,
		BroughtToFront = 0x400000,
		ResetTaskIfNeeded = 0x200000,
		ClearTask = 0x8000,
		IncludeStoppedPackages = 0x20,
		GrantReadUriPermission = 1,
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public string Permission { get; set; }
		public string Name { get; set; }
	}

	public sealed class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}
}
