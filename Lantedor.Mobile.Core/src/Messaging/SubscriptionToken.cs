/*
 * Stands for one subscription and runs a supplied callback when disposed, at most once per token;
 * Disposed reports whether that has happened.
 */
using System;

namespace Lantedor.Mobile.Core.Messaging
{
    public class SubscriptionToken : IDisposable
    {
        private readonly Action m_disposeAction;
        private bool m_disposed;

        public bool Disposed
        {
            get
            {
                return m_disposed;
            }
        }

        public Guid Id { get; private set; }

        /// <summary>
        /// Requires a callback and a non-empty Guid, so every token has both.
        /// </summary>
        internal SubscriptionToken(Guid id, Action disposeAction)
        {
            if (disposeAction == null)
            {
                throw new ArgumentNullException("disposeAction");
            }

            if (id == Guid.Empty)
            {
                throw new ArgumentException("Invalid Guid");
            }

            Id = id;
            m_disposeAction = disposeAction;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!m_disposed)
            {
                if (isDisposing)
                {
                    // Exceptions from the callback are swallowed, so the token is still marked
                    // disposed.
                    try
                    {
                        m_disposeAction();
                    }
                    catch (Exception)
                    { }
                }

                m_disposed = true;
            }
        }
    }
}
