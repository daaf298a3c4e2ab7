// Stand-in for android.os.Looper / Handler (Mono.Android binding): one UI ("main") thread runs the posted
// actions in order; it starts on first use.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper("main"));
		readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
		readonly System.Threading.Thread m_thread;

		Looper(string name)
		{
			m_thread = new System.Threading.Thread(Loop) { IsBackground = true, Name = name };
			m_thread.Start();
		}

		public static Looper MainLooper => s_main.Value;

		internal bool IsCurrentThread => System.Threading.Thread.CurrentThread == m_thread;

		internal void Enqueue(Action action) => m_queue.Add(action);

		void Loop()
		{
			foreach (var action in m_queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					// An exception escaping a message would end the app's process on a device.
					Android.Runtime.AndroidEnvironment.RaiseUnhandled(e);
				}
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper m_looper;

		public Handler(Looper looper) { m_looper = looper; }

		public bool Post(Action action)
		{
			m_looper.Enqueue(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => m_looper.Enqueue(action));
			return true;
		}
	}
}
