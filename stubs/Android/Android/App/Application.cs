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
	}
}
