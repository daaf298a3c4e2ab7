// Stand-in for android.content.Intent / ComponentName / BroadcastReceiver (Mono.Android binding).
using System;
using Android.OS;

namespace Android.Content
{
	public sealed class ComponentName : Java.Lang.Object, IParcelable
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public ComponentName(Context context, Type type) : this(context?.PackageName, type.FullName) { }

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
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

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
