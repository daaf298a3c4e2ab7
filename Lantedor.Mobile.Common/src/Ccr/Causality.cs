using System;

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>
    /// A causality follows the messages posted while it is active, and the handlers they start: an exception thrown
    /// by any of those handlers is posted to its exception port.
    /// </summary>
    public abstract class Causality
    {
        [ThreadStatic]
        private static Causality s_current;

        protected Causality(string name, MessagePort<Exception> exceptionPort)
        {
            Name = name;
            ExceptionPort = exceptionPort;
        }

        internal static Causality Current
        {
            get { return s_current; }
            set { s_current = value; }
        }

        public string Name { get; private set; }

        public MessagePort<Exception> ExceptionPort { get; private set; }
    }

    /// <summary>A causality with a tag, active on this thread until disposed.</summary>
    public sealed class CausalityScope<T> : Causality, IDisposable
    {
        private readonly Causality m_previous;
        private bool m_disposed;

        public CausalityScope(string name, MessagePort<Exception> exceptionPort, T tag)
            : base(name, exceptionPort)
        {
            if (exceptionPort == null)
            {
                throw new ArgumentNullException("exceptionPort");
            }
            Tag = tag;
            m_previous = Current;
            Current = this;
        }

        public T Tag { get; private set; }

        public void Dispose()
        {
            if (!m_disposed)
            {
                m_disposed = true;
                if (Current == this)
                {
                    Current = m_previous;
                }
            }
        }
    }
}
