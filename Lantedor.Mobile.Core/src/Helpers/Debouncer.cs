/*
 * Runs an action once a burst of Trigger calls has been quiet for the timeout, or at the latest
 * maxTimeout after the burst's first trigger, whichever fires first. Both timers share one
 * callback, which stops both before running the action. Unless discardOnAction is set, a trigger
 * that arrived while the action ran is replayed afterwards as a new burst.
 */
namespace Lantedor.Mobile.Core.Helpers;

using System;
using System.Threading;

public sealed class Debouncer : IDisposable
{
    public Debouncer(bool discardOnAction, Action action, int timeout, int maxTimeout)
    {
        m_action = action;
        m_timeout = timeout;
        m_maxTimeout = maxTimeout;
        m_timer = new Timer(Timer_callback);
        m_maxTimer = new Timer(Timer_callback);
        m_discardOnAction = discardOnAction;
    }

    // you cannot call Timer.Change here, because you are canceling the dispose of the timer (set to infinite)
    public void Cancel() => m_canceled = true;

    public void Trigger()
    {
        m_canceled = false;

        if(m_triggerCount == 0 && !m_suspended)
        {
            // The max timer is armed only once per burst, so steady triggering cannot postpone the
            // action forever: with timeout 300, maxTimeout 1000 and a trigger every 100 ms, the
            // action runs 1000 ms after the first trigger.
            m_maxTimer?.Change(m_maxTimeout, Timeout.Infinite);
        }

        m_triggerCount++;

        if(!m_suspended)
        {
            // Each trigger restarts the quiet-period countdown.
            m_timer?.Change(m_timeout, Timeout.Infinite);
        }

        else
        {
            m_triggeredWhileSuspended = true;
        }
    }

    private void Timer_callback(object? state)
    {
        if(m_action == null)
        {
            return;
        }

        // A cancel only takes effect when the next timer fires, and a Trigger before then clears
        // it again.
        if(m_canceled)
        {
            // restore cancel flag
            m_canceled = false;
            m_timer?.Change(Timeout.Infinite, Timeout.Infinite);
            m_maxTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            m_triggerCount = 0;
        }

        else
        {
            // Stopping both timers first keeps the other timer from running the action a second
            // time for the same burst.
            Suspend();
            m_action();
            Resume();
        }
    }

    private void Suspend()
    {
        m_suspended = true;
        m_timer?.Change(Timeout.Infinite, Timeout.Infinite);
        m_maxTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        m_triggerCount = 0;
    }

    private void Resume()
    {
        m_suspended = false;
        m_triggerCount = 0;

        if(m_triggeredWhileSuspended && !m_discardOnAction)
        {
            m_triggeredWhileSuspended = false;
            Trigger();
        }
    }

    public void Dispose()
    {
        m_action = null;
        m_timer?.Dispose();
        m_timer = null;
        m_maxTimer?.Dispose();
        m_maxTimer = null;
    }

    private Action? m_action = null;
    private bool m_suspended = false; // Use of CancellationToken causes the Dispose() operation to be needlessly long, here we do not need it because we have 2 timers
    private bool m_discardOnAction = false;
    private bool m_triggeredWhileSuspended = false;
    private int m_triggerCount = 0;
    private Timer? m_timer;
    private Timer? m_maxTimer;
    private int m_timeout;
    private int m_maxTimeout;
    private volatile bool m_canceled;
}
