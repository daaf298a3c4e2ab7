// Stand-in for Android.Runtime.AndroidEnvironment (Xamarin.Android): the hook for exceptions escaping to the
// Java side (here: escaping a UI-thread message) and the process kill.
using System;

namespace Android.Runtime
{
	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Ends the process at once, as Android's crash handling does.</summary>
		public static void FailFast(string message) => Environment.FailFast(message);

		internal static void RaiseUnhandled(Exception e)
		{
			var args = new RaiseThrowableEventArgs(e);
			UnhandledExceptionRaiser?.Invoke(null, args);
			if (!args.Handled)
			{
				Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: " + e);
				FailFast(e.Message);
			}
		}
	}
}
