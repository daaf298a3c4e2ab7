/*
 * Analytics tracker with an enable switch, settable directly or asynchronously, plus calls to
 * start tracking and to send events, timings and crashes.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Tracking
{
    public interface ITrackerServiceManager
    {
        bool IsEnabled { get; set; }

        Task SetEnabledAsync(bool enabled);

        void SendCrash();

        void StartTracking();

        void SendEvent(string category, string action, string label, long value);

        void SendTiming(TimeSpan duration, string category, string variable, string label);
    }
}
