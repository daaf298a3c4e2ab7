using System;
using System.Collections.Generic;
using System.Threading;
using Timeout = Lantedor.Mobile.Common.Ccr.Timeout;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common
{
    /// <summary>
    /// A request message answered once, by <see cref="PostResult"/> or <see cref="PostFailure"/>. The poster waits
    /// for the answer with a choice run on a queue; a choice with a timeout branch gives up after
    /// <see cref="TimeoutDelay"/>, and the message then counts as timed out.
    /// </summary>
    [Serializable]
    public abstract class ActionMessage<TResult, TError>
    {
        /// <summary>Time given to a request before its timeout branch runs.</summary>
        public static readonly TimeSpan DefaultTimeoutDelay = TimeSpan.FromSeconds(30);

        private enum State
        {
            Pending,
            Result,
            Failure,
            Timeout
        }

        [NonSerialized]
        private object m_sync;
        [NonSerialized]
        private List<Choice> m_choices;
        [NonSerialized]
        private Causality m_answerCausality;
        private State m_state;
        private TimeSpan m_timeoutDelay = DefaultTimeoutDelay;

        public TResult Result { get; private set; }

        public TError Error { get; private set; }

        /// <summary>True once the request has timed out.</summary>
        public bool Timeout
        {
            get { return m_state == State.Timeout; }
        }

        /// <summary>True once the request has an answer or has timed out.</summary>
        public bool IsCompleted
        {
            get { return m_state != State.Pending; }
        }

        public TimeSpan TimeoutDelay
        {
            get { return m_timeoutDelay; }
            set { m_timeoutDelay = value; }
        }

        private object Sync
        {
            get
            {
                if (m_sync == null)
                {
                    Interlocked.CompareExchange(ref m_sync, new object(), null);
                }
                return m_sync;
            }
        }

        public void PostResult(TResult result)
        {
            Complete(State.Result, () => Result = result);
        }

        public void PostFailure(TError error)
        {
            Complete(State.Failure, () => Error = error);
        }

        private void Complete(State state, Action set)
        {
            List<Choice> choices;
            lock (Sync)
            {
                if (m_state != State.Pending)
                {
                    return;
                }
                set();
                m_state = state;
                m_answerCausality = Causality.Current;
                choices = m_choices;
                m_choices = null;
                Monitor.PulseAll(Sync);
            }
            if (choices != null)
            {
                foreach (Choice choice in choices)
                {
                    choice.Run(this, m_answerCausality);
                }
            }
        }

        private void OnTimeoutElapsed()
        {
            List<Choice> choices;
            lock (Sync)
            {
                if (m_state != State.Pending)
                {
                    return;
                }
                m_state = State.Timeout;
                choices = m_choices;
                m_choices = null;
                Monitor.PulseAll(Sync);
            }
            if (choices != null)
            {
                foreach (Choice choice in choices)
                {
                    choice.Run(this, choice.Causality);
                }
            }
        }

        private void AddChoice(Choice choice, bool withTimeout)
        {
            lock (Sync)
            {
                if (m_state == State.Pending)
                {
                    if (m_choices == null)
                    {
                        m_choices = new List<Choice>();
                    }
                    m_choices.Add(choice);
                    if (withTimeout)
                    {
                        MessageDispatcher.StartTimer(m_timeoutDelay, OnTimeoutElapsed);
                    }
                    return;
                }
            }
            choice.Run(this, m_state == State.Timeout ? choice.Causality : m_answerCausality);
        }

        /// <summary>Runs one of the three branches on <paramref name="queue"/>: result, failure, or timeout.</summary>
        public void ActivateChoice(MessageQueue queue, Action<TResult> onResult, Action<TError> onFailure, Action<Timeout> onTimeout)
        {
            AddChoice(new Choice(queue, onResult, onFailure, onTimeout, null), true);
        }

        /// <summary>Runs the result or failure branch on <paramref name="queue"/>, waiting as long as it takes.</summary>
        public void ActivateChoiceIgnoreTimeout(MessageQueue queue, Action<TResult> onResult, Action<TError> onFailure)
        {
            AddChoice(new Choice(queue, onResult, onFailure, null, null), false);
        }

        /// <summary>Runs <paramref name="onResult"/> on <paramref name="queue"/> when the result comes; a failure is not handled.</summary>
        public void ActivateChoiceIgnoreTimeout(MessageQueue queue, Action<TResult> onResult)
        {
            AddChoice(new Choice(queue, onResult, null, null, null), false);
        }

        /// <summary>Runs <paramref name="onAnswer"/> on <paramref name="queue"/> for whichever comes first: result, failure or timeout.</summary>
        public void ActivateSingleChoice(MessageQueue queue, Action<object> onAnswer)
        {
            AddChoice(new Choice(queue, null, null, null, onAnswer), true);
        }

        /// <summary>A task an iterator handler yields to go on once the answer comes or the request times out.</summary>
        public MessageTask Wait()
        {
            return new MessageTask(ActivateSingleChoice);
        }

        /// <summary>Blocks until the answer comes or the timeout delay elapses (then <see cref="Timeout"/> is true).</summary>
        public void WaitForAnswer()
        {
            DateTime end = DateTime.UtcNow + m_timeoutDelay;
            lock (Sync)
            {
                while (m_state == State.Pending)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        break;
                    }
                    Monitor.Wait(Sync, left);
                }
            }
            OnTimeoutElapsed();
        }

        /// <summary>Copies the answer of <paramref name="answered"/> (a copy of this message answered elsewhere) into this message.</summary>
        public void CompleteFrom(ActionMessage<TResult, TError> answered)
        {
            switch (answered.m_state)
            {
                case State.Result:
                    PostResult(answered.Result);
                    break;
                case State.Failure:
                    PostFailure(answered.Error);
                    break;
                case State.Timeout:
                    OnTimeoutElapsed();
                    break;
            }
        }

        protected virtual string ToLogString()
        {
            return GetType().Name;
        }

        public override string ToString()
        {
            return ToLogString();
        }

        private sealed class Choice
        {
            private readonly MessageQueue m_queue;
            private readonly Action<TResult> m_onResult;
            private readonly Action<TError> m_onFailure;
            private readonly Action<Timeout> m_onTimeout;
            private readonly Action<object> m_onAny;

            public Choice(MessageQueue queue, Action<TResult> onResult, Action<TError> onFailure, Action<Timeout> onTimeout, Action<object> onAny)
            {
                if (queue == null)
                {
                    throw new ArgumentNullException("queue");
                }
                m_queue = queue;
                m_onResult = onResult;
                m_onFailure = onFailure;
                m_onTimeout = onTimeout;
                m_onAny = onAny;
                Causality = Causality.Current;
            }

            public Causality Causality { get; private set; }

            public void Run(ActionMessage<TResult, TError> message, Causality causality)
            {
                Action action = null;
                switch (message.m_state)
                {
                    case State.Result:
                        if (m_onResult != null) action = () => m_onResult(message.Result);
                        else if (m_onAny != null) action = () => m_onAny(message.Result);
                        break;
                    case State.Failure:
                        if (m_onFailure != null) action = () => m_onFailure(message.Error);
                        else if (m_onAny != null) action = () => m_onAny(message.Error);
                        break;
                    case State.Timeout:
                        var timeout = new Timeout(message.m_timeoutDelay);
                        if (m_onTimeout != null) action = () => m_onTimeout(timeout);
                        else if (m_onAny != null) action = () => m_onAny(timeout);
                        break;
                }
                if (action != null)
                {
                    m_queue.Enqueue(action, causality);
                }
            }
        }
    }
}

namespace Lantedor.Mobile.Common.Ccr
{
    /// <summary>A request message answered by a result only.</summary>
    [Serializable]
    public abstract class CommandMessage<TResult> : ActionMessage<TResult, Exception>
    {
        /// <summary>Runs the result or timeout branch on <paramref name="queue"/>.</summary>
        public void ActivateChoice(MessageQueue queue, Action<TResult> onResult, Action<Timeout> onTimeout)
        {
            ActivateChoice(queue, onResult, null, onTimeout);
        }
    }
}
