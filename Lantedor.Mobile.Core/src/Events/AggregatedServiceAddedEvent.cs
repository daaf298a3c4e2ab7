using System;

namespace Lantedor.Mobile.Core.Events
{
    /// <summary>
    /// Event triggered when an aggregated service is added to Streaming Platform
    /// </summary>
    public class AggregatedServiceAddedEvent : BroadcastEvent<Type> { }
}
