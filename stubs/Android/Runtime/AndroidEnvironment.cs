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

		/// <summary>Set by a host that runs the app inside its own process (tests): it is told of the crash instead of the
		/// process ending.</summary>
		internal static Action<string> Crashed;

		/// <summary>Ends the process at once, as Android's crash handling does (or tells the host, see Crashed).</summary>
		public static void FailFast(string message)
		{
			if (Crashed != null)
				Crashed(message);
			else
				Environment.FailFast(message);
		}

		/// <summary>The last exception that escaped a UI-thread message.</summary>
		internal static Exception LastUnhandled;

		internal static void RaiseUnhandled(Exception e)
		{
			LastUnhandled = e;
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
