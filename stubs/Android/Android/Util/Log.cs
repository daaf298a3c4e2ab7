// Stand-in for android.util.Log (Mono.Android binding): logcat lines go to standard error as "P/tag: message".
using System;

namespace Android.Util
{
	public static class Log
	{
		static int Write(char priority, string tag, string msg)
		{
			Console.Error.WriteLine("{0}/{1}: {2}", priority, tag, msg);
			// Gives the message's length in characters; Android gives the bytes written.
			return msg?.Length ?? 0;
		}

		public static int Debug(string tag, string msg) => Write('D', tag, msg);
		public static int Info(string tag, string msg) => Write('I', tag, msg);
		public static int Warn(string tag, string msg) => Write('W', tag, msg);
		public static int Error(string tag, string msg) => Write('E', tag, msg);
	}
}

namespace Android.Util
{
	public class AndroidException : Java.Lang.Exception
	{
		public AndroidException(string message) : base(message) { }
	}
}
