// Stand-in for android.os (Mono.Android binding): Bundle (typed key/value map), binder tokens, Debug, Environment.
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public interface IBinder : Android.Runtime.IJavaObject { }

	public interface IParcelable : Android.Runtime.IJavaObject { }

	public class Binder : Java.Lang.Object, IBinder { }

	public static class Debug
	{
		public static bool IsDebuggerConnected => System.Diagnostics.Debugger.IsAttached;

		/// <summary>There is no Java heap: the dump file holds a summary of the managed heap instead.</summary>
		public static void DumpHprofData(string fileName)
		{
			var info = GC.GetGCMemoryInfo();
			System.IO.File.WriteAllText(fileName, string.Format("heap dump {0:o}\ntotal managed memory: {1}\nheap size: {2}\ncollections: {3}/{4}/{5}\n",
				DateTime.Now, GC.GetTotalMemory(false), info.HeapSizeBytes, GC.CollectionCount(0), GC.CollectionCount(1), GC.CollectionCount(2)));
		}
	}

	/// <summary>A map of typed values; a getter for another type than the one stored gives the default.</summary>
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> m_values;

		public Bundle() { m_values = new Dictionary<string, object>(); }
		public Bundle(Bundle other) { m_values = new Dictionary<string, object>(other.m_values); }

		T GetValue<T>(string key, T defaultValue) => m_values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

		public void PutString(string key, string value) => m_values[key] = value;
		public string GetString(string key) => GetValue<string>(key, null);
		public void PutInt(string key, int value) => m_values[key] = value;
		public int GetInt(string key, int defaultValue) => GetValue(key, defaultValue);
		public void PutBoolean(string key, bool value) => m_values[key] = value;
		public bool GetBoolean(string key) => GetValue(key, false);
		public void PutParcelable(string key, IParcelable value) => m_values[key] = value;
		/// <summary>
		/// A copy: removing keys from it leaves the bundle alone, unlike Android, whose key set is
		/// backed by the bundle's map.
		/// </summary>
		public ICollection<string> KeySet() => new List<string>(m_values.Keys);

		/// <summary>The value as a Java object: strings as Java.Lang.String, primitives boxed.</summary>
		public Java.Lang.Object Get(string key)
		{
			if (!m_values.TryGetValue(key, out var value) || value == null)
				return null;
			if (value is Java.Lang.Object javaObject)
				return javaObject;
			if (value is string text)
				return new Java.Lang.String(text);
			return new Java.Lang.Boxed(value);
		}

		internal void PutValue(string key, object value) => m_values[key] = value;
		internal object GetValueInternal(string key) => m_values.TryGetValue(key, out var value) ? value : null;
		public bool ContainsKey(string key) => m_values.ContainsKey(key);
		public void PutLong(string key, long value) => m_values[key] = value;
		public void PutCharSequence(string key, string value) => m_values[key] = value;
		public string GetCharSequence(string key) => GetValue<string>(key, null);
		public long GetLong(string key, long defaultValue = 0) => GetValue(key, defaultValue);
		public int GetInt(string key) => GetValue(key, 0);
		public bool GetBoolean(string key, bool defaultValue) => GetValue(key, defaultValue);
		public string GetString(string key, string defaultValue) => GetValue(key, defaultValue);
		public void PutStringArray(string key, string[] value) => m_values[key] = value;
		public string[] GetStringArray(string key) => GetValue<string[]>(key, null);
		public void PutBundle(string key, Bundle value) => m_values[key] = value;
		public Bundle GetBundle(string key) => GetValue<Bundle>(key, null);
		public void PutDouble(string key, double value) => m_values[key] = value;
		public double GetDouble(string key) => GetValue(key, 0d);
		public void PutFloat(string key, float value) => m_values[key] = value;
		public float GetFloat(string key) => GetValue(key, 0f);
		public bool IsEmpty => m_values.Count == 0;
		public void Remove(string key) => m_values.Remove(key);
		public void Clear() => m_values.Clear();
	}
}

namespace Android.OS
{
	/// <summary>Shared storage of the emulated device: always mounted.</summary>
	public static class Environment
	{
		public const string MediaMounted = "mounted";
		public static string ExternalStorageState => MediaMounted;
		public const string DirectoryDcim = "DCIM";

		/// <summary>The shared storage root: a folder of the data folder.</summary>
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.Runtime.DataFolder.Sub("sdcard"));
	}
}
