// Stand-in for Android.Runtime (Xamarin.Android's Java interop layer): Java object handles, JavaCast, the
// resource id update hook. There is no JVM: every "Java object" is a plain .NET object.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	public static class Extensions
	{
		/// <summary>Java-side cast: here the object already is the .NET type, so a checked cast.</summary>
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			if (instance == null)
				return null;
			if (instance is TResult result)
				return result;
			throw new InvalidCastException(string.Format("Unable to convert instance of type '{0}' to type '{1}'.", instance.GetType().FullName, typeof(TResult).FullName));
		}
	}

	/// <summary>Marks the application's generated Resource class (Xamarin's convention).</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; set; }
		public bool IsApplication { get; set; }
	}

	public static class ResourceIdManager
	{
		static bool s_updated;

		/// <summary>Calls the application's Resource.UpdateIdValues() once, which copies the app's ids into the
		/// library Resource classes.</summary>
		public static void UpdateIdValues()
		{
			if (s_updated)
				return;
			var resource = Android.Content.Res.AppResources.ResourceClass;
			if (resource == null)
				return;
			s_updated = true;
			resource.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
		}

		/// <summary>Lets the next app's ids be copied (the host starts another app).</summary>
		internal static void Reset() => s_updated = false;
	}
}
