// Stand-in for android.content.SharedPreferences (Mono.Android binding): one instance per name in the process,
// kept in <data>/shared_prefs/NAME.xml in Android's own file format (<map><string name=..>..</string>
// <int name=.. value=../>...</map>). A getter for another type than the one stored throws ClassCastException.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;

namespace Java.Lang
{
	public class ClassCastException : RuntimeException
	{
		public ClassCastException(string message) : base(message) { }
	}
}

namespace Android.Content
{
	public interface ISharedPreferences : IJavaObject
	{
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly ConcurrentDictionary<string, SharedPreferences> s_instances = new ConcurrentDictionary<string, SharedPreferences>();
		readonly string m_path;
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		SharedPreferences(string path)
		{
			m_path = path;
			if (File.Exists(path))
				foreach (var element in XDocument.Load(path).Root.Elements())
					m_values[(string)element.Attribute("name")] = Parse(element);
		}

		public static SharedPreferences Get(string name)
		{
			var path = Path.Combine(DataFolder.Sub("shared_prefs"), name + ".xml");
			return s_instances.GetOrAdd(path, p => new SharedPreferences(p));
		}

		static object Parse(XElement element)
		{
			var value = (string)element.Attribute("value");
			switch (element.Name.LocalName)
			{
				case "boolean": return bool.Parse(value);
				case "int": return int.Parse(value, CultureInfo.InvariantCulture);
				case "long": return long.Parse(value, CultureInfo.InvariantCulture);
				case "float": return float.Parse(value, CultureInfo.InvariantCulture);
				// Other elements, such as a string set, are read as their text; Android reads a
				// set element as a set of strings.
				default: return element.Value;
			}
		}

		T Get<T>(string key, T defValue)
		{
			lock (m_values)
			{
				if (!m_values.TryGetValue(key, out var value))
					return defValue;
				if (value is T typed)
					return typed;
				throw new Java.Lang.ClassCastException(string.Format("{0} cannot be cast to {1}", value.GetType().Name, typeof(T).Name));
			}
		}

		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public string GetString(string key, string defValue) => Get(key, defValue);

		public bool Contains(string key)
		{
			lock (m_values)
				return m_values.ContainsKey(key);
		}

		public ISharedPreferencesEditor Edit() => new Editor(this);

		bool Apply(bool clear, Dictionary<string, object> changes)
		{
			lock (m_values)
			{
				if (clear)
					m_values.Clear();
				foreach (var change in changes)
				{
					if (change.Value == null)
						m_values.Remove(change.Key);
					else
						m_values[change.Key] = change.Value;
				}
				var map = new XElement("map", m_values.Select(v => ToElement(v.Key, v.Value)));
				try
				{
					new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(m_path);
					return true;
				}
				catch (IOException)
				{
					return false;
				}
			}
		}

		static XElement ToElement(string key, object value)
		{
			var name = new XAttribute("name", key);
			switch (value)
			{
				case string text: return new XElement("string", name, text);
				case bool b: return new XElement("boolean", name, new XAttribute("value", b ? "true" : "false"));
				case int i: return new XElement("int", name, new XAttribute("value", i.ToString(CultureInfo.InvariantCulture)));
				case long l: return new XElement("long", name, new XAttribute("value", l.ToString(CultureInfo.InvariantCulture)));
				default: return new XElement("float", name, new XAttribute("value", ((float)value).ToString("R", CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>Gathers changes; Commit/Apply write them all at once (a removal is a null value).</summary>
		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences m_owner;
			readonly Dictionary<string, object> m_changes = new Dictionary<string, object>();
			bool m_clear;

			public Editor(SharedPreferences owner) { m_owner = owner; }

			ISharedPreferencesEditor Put(string key, object value)
			{
				m_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);

			public ISharedPreferencesEditor Clear()
			{
				m_clear = true;
				return this;
			}

			public bool Commit()
			{
				var result = m_owner.Apply(m_clear, m_changes);
				m_changes.Clear();
				m_clear = false;
				return result;
			}

			/// <summary>
			/// This writes the file before returning, whereas Android's apply updates memory at
			/// once and writes the file in the background.
			/// </summary>
			public void Apply() => Commit();
		}
	}
}
