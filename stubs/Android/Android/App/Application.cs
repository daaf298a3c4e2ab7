// Stand-in for android.app.Application (Mono.Android binding): the process-wide application context.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		static Context s_context;

		public Application() { s_context = this; }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { s_context = this; }

		/// <summary>The application context: the app's Application object, or a plain one when the app made none.</summary>
		public static Context Context => s_context ?? (s_context = new Application());

		public virtual void OnCreate() { }
		public virtual void OnLowMemory() { }
		public virtual void OnTerminate() { }

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => ActivityStack.Register(callback);

		public interface IActivityLifecycleCallbacks : IJavaObject
		{
			void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}
}
