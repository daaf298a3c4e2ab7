// Stand-in for the Security Center SDK (Lantedor.Sdk.Events): the events the engine raises through
// Engine.EventReceived (door, alarm, recording and bookmark events, and the PTZ events callers raise
// through ActionManager.RaiseEvent).
using System;

namespace Lantedor.Sdk.Events
{
    public class Event
    {
        public Event(EventType type)
        {
            Type = type;
        }

        public EventType Type { get; private set; }

        /// <summary>The entity the event is about (camera, door, alarm).</summary>
        public Guid SourceEntity { get; set; }

        /// <summary>UTC time of the event.</summary>
        public DateTime Timestamp { get; set; }

        /// <summary>The user who caused it, or Guid.Empty.</summary>
        public Guid UserGuid { get; set; }

        public override string ToString()
        {
            return Type + " " + SourceEntity + " " + Timestamp.ToString("o");
        }
    }

    /// <summary>A door event; DoorSide is the side it happened on, or Guid.Empty.</summary>
    public class DoorEvent : Event
    {
        public DoorEvent(EventType type, Guid door, Guid doorSide, Guid user)
            : base(type)
        {
            SourceEntity = door;
            DoorSide = doorSide;
            UserGuid = user;
            Timestamp = DateTime.UtcNow;
        }

        public Guid DoorSide { get; private set; }
    }

    /// <summary>An alarm event: triggered or acknowledged; SourceEntity is the alarm.</summary>
    public class AlarmEvent : Event
    {
        public AlarmEvent(EventType type, Lantedor.Sdk.Entities.AlarmInstance instance, Guid user)
            : base(type)
        {
            SourceEntity = instance.Alarm;
            Instance = instance;
            UserGuid = user;
            Timestamp = DateTime.UtcNow;
        }

        public Lantedor.Sdk.Entities.AlarmInstance Instance { get; private set; }
    }
}
