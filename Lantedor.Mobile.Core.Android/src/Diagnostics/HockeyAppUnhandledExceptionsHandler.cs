using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Tracking;

#pragma warning disable 4014
namespace Lantedor.Mobile.Core.Android.Diagnostics
{
    /// <summary>
    /// This class allows to automatically save a trace of an unhanded exception and send it to a server.
    /// </summary>
    public class HockeyAppUnhandledExceptionsHandler
    {
        private static readonly string MemoryDumpFileName = "OutOfMemory.hprof";
        private static readonly string UnhandledExceptionDirectory = "UnhandledExceptionData";
        private static readonly string UnhandledLogFileName = "UnhandledException.log";

        /// <summary>
        /// The storage key used to persist a pending fatal crash if one is happenning. 
        /// </summary>
        private static readonly string PersistedCrashStorageKey = "ScMobile_FatalCrashStorageKey";

        /// <summary>
        /// Subscribing in the constructor means every created instance adds another set of
        /// handlers.
        /// </summary>
        protected HockeyAppUnhandledExceptionsHandler(Context context, ILogger logger, bool dumpMemory, ITrackerServiceManager tracker, ICrashReporter crashReporter)
        {
            AppLogger = logger;
            m_privatePath = System.IO.Path.Combine(context.FilesDir.Path, UnhandledExceptionDirectory);
            m_dumpMemory = dumpMemory;
            m_tracker = tracker;
            m_crashReporter = crashReporter;

            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser += OnAndroidEnvironmentUnhandledException;
            TaskScheduler.UnobservedTaskException += OnTaskSchedulerUnhandledException;
        }

        /// <summary>
        /// Called when a task scheduler had an unhandled exception.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event args containing the thrown exception.</param>
        private void OnTaskSchedulerUnhandledException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (e != null)
            {
                // With tracking on the crash goes to the reporter; otherwise it is kept in the
                // persistent store to be sent later.
                if (m_tracker?.IsEnabled == true)
                {
                    m_crashReporter?.ReportFatalException(e.Exception);
                }
                else
                {
                    TraceToStorage(e.Exception);
                }
            }
            // The process is ended even when the event arguments are null, so nothing runs after
            // an unobserved task fault.
            AndroidEnvironment.FailFast("Unhandled exception");
        }

        /// <summary>
        /// Called when an android exception was raised.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event args containing the exception.</param>
        private void OnAndroidEnvironmentUnhandledException(object sender, RaiseThrowableEventArgs args)
        {
            if (args != null)
            {
                if (m_tracker?.IsEnabled == true)
                {
                    m_crashReporter?.ReportFatalException(args.Exception);
                }
                else
                {
                    TraceToStorage(args.Exception);
                }

                // Marked handled so the runtime does not raise it again, since FailFast below ends
                // the process anyway.
                args.Handled = true;
            }
            AndroidEnvironment.FailFast("Unhandled exception");
        }

        /// <summary>
        /// Called when an app domain has an exception.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event args containing the thrown exception.</param>
        private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                // ExceptionObject may be a non-Exception object; that case is neither reported nor
                // stored.
                Exception ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    if (m_tracker?.IsEnabled == true)
                    {
                        m_crashReporter?.ReportFatalException(ex);
                    }
                    else
                    {
                        TraceToStorage(ex);
                    }
                }
            }
            AndroidEnvironment.FailFast("Unhandled exception");
        }

        private ILogger AppLogger { get; set; }
    
        private readonly bool m_dumpMemory;

        private readonly string m_privatePath;

        private static HockeyAppUnhandledExceptionsHandler s_instance;

        private readonly ITrackerServiceManager m_tracker;
        private readonly ICrashReporter m_crashReporter;


        /// <summary>
        /// Gets the current crash data to send, if any.
        /// 
        /// Will be null if there is no currently persisted crash to send.
        /// </summary>
        /// <returns>The data of the latest crash, if any is available. Otherwise null.</returns>
        public static CrashData GetLatestCrash()
        {
            // Retrieving the crash data.
            var crashData = DependencyResolver.Container.Resolve<IPersistentStore>().Load<CrashData>(PersistedCrashStorageKey);

            // Only return the crash data if it contains any valuable crash detail.
            return crashData.CrashDetails == null ? null : crashData;
        }

        /// <summary>
        /// Clears any pending or persisted fatal crashes.
        /// </summary>
        public static void ClearLatestCrash()
        {
            DependencyResolver.Container.Resolve<IPersistentStore>().Remove<CrashData>(PersistedCrashStorageKey);
        }

        public static IEnumerable<string> Initialize(Context context, ILogger logger, bool dumpMemory, ITrackerServiceManager tracker, ICrashReporter crashReporter)
        {           
            IList<string> unhandledLogs = new List<string>();
            // Creating the handler first means the crash hooks are active even if moving old files
            // fails below.
            s_instance = new HockeyAppUnhandledExceptionsHandler(context, logger, dumpMemory, tracker, crashReporter);
            
            try
            {
                // Files are only moved when external storage is mounted, so earlier files remain
                // in private storage until then.
                if (Directory.Exists(s_instance.m_privatePath) && global::Android.OS.Environment.ExternalStorageState.Equals(global::Android.OS.Environment.MediaMounted))
                {   
                    var path= System.IO.Path.Combine(context.GetExternalFilesDir(null).AbsolutePath , UnhandledExceptionDirectory);
                    if (Directory.Exists(path))
                    {
                        // Any earlier copy on external storage is wiped so the list holds only
                        // files from the last crash.
                        Directory.Delete(path, true);
                    }
                    
                    Directory.CreateDirectory(path);
                    foreach (var file in Directory.EnumerateFiles(s_instance.m_privatePath))
                    {
                        var fileName = System.IO.Path.GetFileName(file);
                        var destination = System.IO.Path.Combine(path, fileName);
                        // Moving, not copying, empties the private folder so the same files are
                        // not returned on the next start.
                        File.Move(file, destination);
                        unhandledLogs.Add(destination);
                    }
                }

                return unhandledLogs;
            }
            catch (System.Exception ex)
            {
                // Returns null rather than an empty list on failure, so callers must check for
                // null.
                logger.TraceError(ex);
               
                return null;
            }                 
        }
        
        /// <summary>
        /// Trace the exception to storage.
        /// </summary>
        /// <param name="ex">The exception thrown.</param>
        private void TraceToStorage(System.Exception ex)
        {
            try
            {   
                // Persisting the crash data.
                var crashData = new CrashData() { CrashDetails = ex.ToString(), UtcCrashTime = DateTime.UtcNow };
                DependencyResolver.Container.Resolve<IPersistentStore>()
                    .Save(PersistedCrashStorageKey, crashData);

                if (Directory.Exists(s_instance.m_privatePath))
                {
                    // The private folder is recreated empty so that only this crash's dump is
                    // present at the next start.
                    Directory.Delete(s_instance.m_privatePath, true);
                }
                Directory.CreateDirectory(s_instance.m_privatePath);
                if (m_dumpMemory)
                {
                    // A heap dump can be large; it is written only when memory dumping was
                    // requested.
                    MemoryDump.Dump(System.IO.Path.Combine(m_privatePath, MemoryDumpFileName));
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
#pragma warning restore 4014
