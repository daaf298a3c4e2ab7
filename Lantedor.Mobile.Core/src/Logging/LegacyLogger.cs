/*
 * Implements logging for Microsoft.Extensions.Logging that sends every entry to a Trace extension
 * on Application.Current and also sends entries with an exception to an optional diagnostic
 * tracer. LegacyLoggerFactory owns one LegacyLoggerProvider. The provider builds loggers from a
 * tracer resolver and caches one logger per category name, ignoring case. The generic LegacyLogger
 * takes its category from the short name of its type argument. Disposing the factory disposes the
 * provider, which clears its cache, and then drops it, so CreateLogger returns null after that.
 */
using System;
using System.Collections.Concurrent;

using Lantedor.Mobile.Core.Extensions;

using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Logging
{
    internal class LegacyLogger : ILogger
    {
        /// <summary>
        /// Internal and not readonly so that the provider's object initializer and the generic
        /// subclass constructor can set it after the base constructor has run. A null or empty
        /// value selects the Trace overload that takes no category.
        /// </summary>
        internal string? _categoryName;
        private readonly IDiagnosticTracer? _diagnosticTracer;
#pragma warning disable IDE1006

        public LegacyLogger(IDiagnosticTracer? diagnosticTracer)
        {
            _diagnosticTracer = diagnosticTracer;
        }

        public IDisposable BeginScope<TState>(TState state) => null!;

        /// <summary>
        /// Every level is enabled, so the guard in Log never returns early.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var result = logLevel.ToString();
            // A null formatter result becomes an empty string before it is traced.
            var message = formatter(state, exception) ?? "";
            // Interpolation turns a null exception into an empty string; a non-null exception
            // gives its ToString text, which includes the stack trace.
            var stackTrace = $"{exception}";

            if (exception != null)
            {
                // Only entries with an exception reach the diagnostic tracer, and the
                // null-conditional call skips them when no tracer was resolved. An unset category
                // is sent as an empty string.
                _diagnosticTracer?.TraceExceptionToCloudDiagnostics(exception, new DiagnosticData(_categoryName ?? string.Empty, logLevel.ToString(), message, stackTrace));
            }

            // Loggers without a category trace only the level, message and exception text;
            // otherwise the category is passed first.
            if (string.IsNullOrEmpty(_categoryName))
            {
                Application.Current.Trace(result, message, stackTrace);
                return;
            }

            Application.Current.Trace(_categoryName, result, message, stackTrace);
        }
    }

#pragma warning restore IDE1006
    internal sealed class LegacyLogger<TCategoryType> : LegacyLogger, ILogger<TCategoryType>, ILogger
    {
        /// <summary>
        /// For example, LegacyLogger&lt;ModuleManager&gt; gets the category "ModuleManager", with
        /// no namespace.
        /// </summary>
        public LegacyLogger(IDiagnosticTracer? diagnosticTracer) : base(diagnosticTracer) => _categoryName = typeof(TCategoryType).Name;
    }

    /// <summary>
    /// A logger factory that creates loggers that will trace to live monitoring and console.
    /// </summary>
    /// <remarks>
    /// Can be removed once project uses .Net6 or more. In that framework, Host has the PR to override the Logging Services. No changes will be required to keep things working.
    /// </remarks>
    [Obsolete("Will be removed once project uses .Net 6 or more. No changes will be required to keep things working", false)]
    internal sealed class LegacyLoggerFactory : ILoggerFactory
    {
        private LegacyLoggerProvider? _legacyLoggerProvider;

        public LegacyLoggerFactory(Func<IDiagnosticTracer?> diagnosticTracerResolver)
        {
            // The provider keeps the resolver rather than a tracer, so a tracer is looked up each
            // time a logger for a new category is created.
            _legacyLoggerProvider = new LegacyLoggerProvider(diagnosticTracerResolver);
        }

        public void AddProvider(ILoggerProvider provider) => throw new System.NotImplementedException();

        public ILogger CreateLogger(string categoryName) => _legacyLoggerProvider?.CreateLogger(categoryName)!;

        public void Dispose()
        {
            _legacyLoggerProvider?.Dispose();
            _legacyLoggerProvider = null;
        }
    }

    /// <summary>
    /// A logger provider that creates loggers that will trace to live monitoring and console.
    /// </summary>
    internal sealed class LegacyLoggerProvider : ILoggerProvider
    {
        private readonly Func<IDiagnosticTracer?> _diagnosticTracerResolver;
        /// <summary>
        /// Keys compare case-insensitively, so "Sync" and "sync" share one logger.
        /// </summary>
        private readonly ConcurrentDictionary<string, LegacyLogger> _loggers = new ConcurrentDictionary<string, LegacyLogger>(StringComparer.OrdinalIgnoreCase);

        public LegacyLoggerProvider(Func<IDiagnosticTracer?> diagnosticTracerResolver)
        {
            _diagnosticTracerResolver = diagnosticTracerResolver;
        }

        /// <summary>
        /// GetOrAdd may run this factory more than once under contention, but only one logger per
        /// key is stored. The resolver runs inside the factory, so a cached logger keeps a null
        /// tracer if none was available when it was created.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => _loggers.GetOrAdd(categoryName, name => new LegacyLogger(_diagnosticTracerResolver())
                                                                                                    {
                                                                                                        _categoryName = name
                                                                                                    });

        /// <summary>
        /// Clearing only drops the cached loggers; loggers already handed out keep working.
        /// </summary>
        public void Dispose() => _loggers.Clear();
    }
}
