// Stand-in for the maker's concurrency library (Lantedor.Concurrency): call flows written as iterators
// that yield continuations; the flow resumes (on the thread pool) once the yielded continuation's
// Callback has been called.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lantedor.Concurrency
{
    public interface IContinuation
    {
        bool CallbackCalled { get; }

        /// <summary>Runs <paramref name="next"/> once Callback is called (at once if it already was).</summary>
        void OnCallback(Action next);
    }

    public class Continuation : IContinuation
    {
        private readonly object m_lock = new object();
        private Action m_next;

        public bool CallbackCalled { get; private set; }

        public void Callback()
        {
            Action next;
            lock (m_lock)
            {
                CallbackCalled = true;
                next = m_next;
                m_next = null;
            }
            if (next != null)
            {
                next();
            }
        }

        public void OnCallback(Action next)
        {
            lock (m_lock)
            {
                if (!CallbackCalled)
                {
                    m_next = next;
                    return;
                }
            }
            next();
        }
    }

    public static class Callflow
    {
        /// <summary>Runs <paramref name="flow"/>; <paramref name="completed"/> gets null at its end, or the exception that stopped it.</summary>
        public static void BeginExecute(IEnumerator<IContinuation> flow, Action<Exception> completed)
        {
            if (flow == null)
            {
                throw new ArgumentNullException("flow");
            }
            ThreadPool.QueueUserWorkItem(state => Step(flow, completed));
        }

        private static void Step(IEnumerator<IContinuation> flow, Action<Exception> completed)
        {
            try
            {
                while (flow.MoveNext())
                {
                    var continuation = flow.Current;
                    if (continuation == null || continuation.CallbackCalled)
                    {
                        continue;
                    }
                    continuation.OnCallback(() => ThreadPool.QueueUserWorkItem(state => Step(flow, completed)));
                    return;
                }
            }
            catch (Exception ex)
            {
                if (completed != null)
                {
                    completed(ex);
                }
                return;
            }
            if (completed != null)
            {
                completed(null);
            }
        }
    }
}
