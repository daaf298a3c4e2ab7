/*
 * Static logging front end that forwards each call to an ILogger resolved lazily from
 * DependencyResolver.Container and drops messages below the current trace level. While no ILogger
 * can be resolved, calls are dropped and resolution is tried again on the next call.
 */
using System;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Diagnostics
{
    public static class Logger
    {
        private static object s_initializationLock = new object();
        private static ILogger s_Logger;

        private static ILogger NestedInstance {
            get {
                if (s_Logger == null) {
                    lock (s_initializationLock) {
                        DependencyResolver.Container.TryResolve (out s_Logger);
                    }
                }
                return s_Logger;
            }
        }

        /// <summary>
        /// Warning is the default, so Debug and Information messages are dropped until the level is
        /// lowered.
        /// </summary>
        private static LogType s_currentLevel = LogType.Warning;
        public static LogType CurrentTraceLevel {
            get {
                return s_currentLevel;
            }
            set {
                s_currentLevel = value;
            }
        }

        public static void TraceDebug(string message, params object[] arguments) {
            // Debug messages need the level to be exactly Debug; the Verbose and DEBUG aliases
            // share that value.
            if (NestedInstance != null && CurrentTraceLevel == LogType.Debug) {
                NestedInstance.TraceDebug(message, arguments);
            }
        }

        public static void TraceError(Exception ex) {
            // Example: at Warning (2), 2 <= 3 lets errors through; at None (4) they are dropped.
            if (NestedInstance != null && CurrentTraceLevel <= LogType.Error) {
                NestedInstance.TraceError(ex.ToString(), null);
            }
        }

        public static void TraceError(string message, params object[] arguments) {
            if (NestedInstance != null && CurrentTraceLevel <= LogType.Error) {
                NestedInstance.TraceError(message, arguments);
            }
        }

        public static void TraceInformation(string message, params object[] arguments) {
            if (NestedInstance != null && CurrentTraceLevel <= LogType.Information) {
                NestedInstance.TraceInformation(message, arguments);
            }
        }

        public static void TraceWarning(Exception ex) {
            if (NestedInstance != null && CurrentTraceLevel <= LogType.Warning) {
                NestedInstance.TraceWarning(ex.ToString(), null);
            }
        }

        public static void TraceWarning(string message, params object[] arguments) {
            if (NestedInstance != null && CurrentTraceLevel <= LogType.Warning) {
                NestedInstance.TraceWarning(message, arguments);
            }
        }

        //FOR TESTS ONLY: force reset of the logger
        internal static void ResetState(){
            // Clears the cached logger so the next call resolves again, and restores the Warning
            // default level.
            s_Logger = null;
            s_currentLevel = LogType.Warning;
        }
    }
}
