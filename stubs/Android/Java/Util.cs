// Stand-in for java.util.concurrent executors (Mono.Android binding): a single-thread executor runs its
// commands in order on one background thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Java.Lang
{
	public interface IRunnable : Android.Runtime.IJavaObject
	{
		void Run();
	}
}

namespace Java.Util.Concurrent
{
	public interface IExecutor : Android.Runtime.IJavaObject
	{
		void Execute(Java.Lang.IRunnable command);
	}

	public interface IExecutorService : IExecutor
	{
	}

	public static class Executors
	{
		public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();

		sealed class SingleThreadExecutor : Java.Lang.Object, IExecutorService
		{
			readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();

			public SingleThreadExecutor()
			{
				new System.Threading.Thread(() =>
				{
					// A command's exception is not caught and escapes this thread; Java's executor
					// would instead run later commands on a fresh thread.
					foreach (var action in m_queue.GetConsumingEnumerable())
						action();
				}) { IsBackground = true, Name = "pool-thread" }.Start();
			}

			public void Execute(Java.Lang.IRunnable command) => m_queue.Add(command.Run);
		}

		/// <summary>Stand-in hook: runs a .NET action on any executor.</summary>
		internal static void Run(IExecutor executor, Action action) => executor.Execute(new Runnable(action));

		sealed class Runnable : Java.Lang.Object, Java.Lang.IRunnable
		{
			readonly Action m_action;
			public Runnable(Action action) { m_action = action; }
			public void Run() => m_action();
		}
	}
}
