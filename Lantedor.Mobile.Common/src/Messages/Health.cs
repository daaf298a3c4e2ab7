using System;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common
{
    /// <summary>The parts of the server whose health is shown in the admin pages.</summary>
    public enum HealthDataId
    {
        RestApiPort,
        HttpStreamingPort,
        BlackberryListener,
        AndroidListener,
        ManagerHttpListener,
        PushNotification,
        Ssl,
        LantedorFeedbackServiceConnection,
        SecurityCenterConnection,
        License,
        WebService,
        VirtualFolder
    }

    public enum HealthState
    {
        Unknown,
        NotConfigured,
        Ok,
        Good,
        Healthy,
        Valid,
        Operational,
        OperationalWithWarning,
        Warning,
        Error,
        Broken,
        Failed,
        Critical
    }

    [Serializable]
    public class HealthData
    {
        public HealthData(HealthDataId id, HealthState state)
            : this(id, state, null)
        {
        }

        public HealthData(HealthDataId id, HealthState state, LanguageResourceInfo message)
        {
            Id = id;
            State = state;
            Message = message;
            // Time is local time at creation, not UTC.
            Time = DateTime.Now;
        }

        public HealthDataId Id { get; private set; }
        public HealthState State { get; private set; }
        public LanguageResourceInfo Message { get; private set; }
        public DateTime Time { get; private set; }

        /// <summary>True for the states that need attention.</summary>
        public bool IsProblem
        {
            // Unknown, NotConfigured and the good states (Ok to Operational) are not problems.
            // OperationalWithWarning counts as one.
            get { return State == HealthState.Warning || State == HealthState.Error || State == HealthState.Broken || State == HealthState.Failed || State == HealthState.OperationalWithWarning || State == HealthState.Critical; }
        }
    }

    /// <summary>Tells the health monitor the state of a part.</summary>
    [Serializable]
    public class UpdateHealthMonitor
    {
        public UpdateHealthMonitor(HealthData data)
        {
            // A null HealthData is rejected here, so Data is never null.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            Data = data;
        }

        public HealthData Data { get; private set; }
    }

    /// <summary>Asks the health monitor for the state of every part.</summary>
    [Serializable]
    public sealed class GetHealthDataCommand : CommandMessage<HealthData[]>
    {
    }
}
