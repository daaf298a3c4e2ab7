using System;
using Android.Content;
using Android.OS;

namespace Lantedor.Mobile.Core.Android
{
	/// <summary>
	/// Runs actions on the application's main (UI) thread.
	/// </summary>
	public static class MainThreadHelper
	{
		private static Handler s_handler;

		/// <summary>
		/// Binds the helper to the main looper of the given context; call once at start-up, before any Post.
		/// </summary>
		public static void Initialize(Context ctx)
		{
			s_handler = new Handler(ctx.MainLooper);
		}

		/// <summary>
		/// Queues the action on the main thread; it runs after the messages already queued.
		/// </summary>
		public static void Post(Action action)
		{
			s_handler.Post(action);
		}
	}
}
