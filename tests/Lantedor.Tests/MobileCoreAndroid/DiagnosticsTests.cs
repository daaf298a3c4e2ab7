using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using Lantedor.Mobile.Core.Android.Diagnostics;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	[Collection("MobileCoreAndroid")]
	public class DiagnosticsTests
	{
		public DiagnosticsTests() { AndroidCoreSetup.NewContainer(); }

		[Fact]
		public void LogLinesAreCachedUntilAnErrorOrACopyAndCopiedToSharedStorage()
		{
			var context = Application.Context;
			var logger = new Logger(context);
			// A new marker on each run keeps lines left in the same log file by earlier runs from
			// passing the checks.
			var marker = Guid.NewGuid().ToString("N");
			var logFile = Path.Combine(context.FilesDir.Path, "Log.txt");

			logger.TraceInformation("info {0}", marker);
			// Information lines stay cached, and only the error below writes them to the file.
			Assert.DoesNotContain("info " + marker, File.ReadAllText(logFile));
			logger.TraceError("error {0}", marker);
			Assert.Contains("info " + marker, File.ReadAllText(logFile));

			logger.TraceWarning("warning {0}", marker);
			// The copy must include the warning, so copying writes out cached lines first.
			var copies = logger.CopyLogsPublicStorage(context).ToList();

			Assert.Equal(Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, "Log.txt"), copies[0]);
			Assert.Contains("warning " + marker, File.ReadAllText(copies[0]));
		}

		[Fact]
		public void CrashFilesOfThePreviousRunAreMovedToSharedStorageAtStart()
		{
			var context = Application.Context;
			var privateFolder = Path.Combine(context.FilesDir.Path, "UnhandledExceptionData");
			Directory.CreateDirectory(privateFolder);
			File.WriteAllText(Path.Combine(privateFolder, "OutOfMemory.hprof"), "dump");

			try
			{
				// Initialize returns the new paths of the moved files. It also hooks process-wide
				// handlers, which Unhook removes in finally.
				var moved = HockeyAppUnhandledExceptionsHandler.Initialize(context, new Logger(context), false, null, null).ToList();

				var expected = Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, "UnhandledExceptionData", "OutOfMemory.hprof");
				Assert.Equal(new[] { expected }, moved);
				Assert.Equal("dump", File.ReadAllText(expected));
				Assert.Empty(Directory.EnumerateFiles(privateFolder));
				Assert.Null(HockeyAppUnhandledExceptionsHandler.GetLatestCrash());
			}
			finally
			{
				Unhook();
			}
		}

		/// <summary>The hooks end the process on any unhandled exception: they must not outlive the test.</summary>
		static void Unhook()
		{
			var type = typeof(HockeyAppUnhandledExceptionsHandler);
			// For -= to remove a handler, the delegate must be equal to the subscribed one: the
			// same target instance and the same method.
			var instance = type.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			T Hook<T>(string name) where T : Delegate => (T)Delegate.CreateDelegate(typeof(T), instance, type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance));
			AppDomain.CurrentDomain.UnhandledException -= Hook<UnhandledExceptionEventHandler>("OnAppDomainUnhandledException");
			AndroidEnvironment.UnhandledExceptionRaiser -= Hook<EventHandler<RaiseThrowableEventArgs>>("OnAndroidEnvironmentUnhandledException");
			TaskScheduler.UnobservedTaskException -= Hook<EventHandler<UnobservedTaskExceptionEventArgs>>("OnTaskSchedulerUnhandledException");
		}
	}
}
