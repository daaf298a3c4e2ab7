// Stand-in for android.os.Looper / Handler (Mono.Android binding): one UI ("main") thread runs the posted
// actions in order; it starts on first use. The host can run an action on it and wait, and ask whether it is idle.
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

		int m_pending;

		internal void Enqueue(Action action)
		{
			Interlocked.Increment(ref m_pending);
			m_queue.Add(action);
		}

		/// <summary>No message is queued or running.</summary>
		internal bool IsIdle => Volatile.Read(ref m_pending) == 0;

		/// <summary>Runs the function on this thread and waits for its result (its exception is rethrown here); a thread
		/// that does not get to it in time is not responding (TimeoutException).</summary>
		internal T Invoke<T>(Func<T> function, int timeoutMilliseconds = Timeout.Infinite)
		{
			if (IsCurrentThread)
				return function();
			var done = new System.Threading.Tasks.TaskCompletionSource<T>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
			Enqueue(() =>
			{
				try { done.SetResult(function()); }
				catch (Exception e) { done.SetException(e); }
			});
			if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(timeoutMilliseconds))
				throw new TimeoutException("Application Not Responding: the UI thread is busy");
			return done.Task.GetAwaiter().GetResult();
		}

		/// <summary>The looper's thread (compare with Java.Lang.Thread.CurrentThread()).</summary>
		public Java.Lang.Thread Thread => Java.Lang.Thread.Of(m_thread);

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
				finally
				{
					Interlocked.Decrement(ref m_pending);
				}
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper m_looper;

		public Handler(Looper looper) { m_looper = looper; }

		/// <summary>A handler for the UI thread (the only thread with a looper here).</summary>
		public Handler() : this(Looper.MainLooper) { }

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
