// Stand-in for the Security Center SDK (Lantedor.Sdk.Events.Video): the PTZ events a caller raises
// through ActionManager.RaiseEvent.
namespace Lantedor.Sdk.Events.Video
{
    public class PtzActivatedEvent : Event
    {
        private PtzActivatedEvent() : base(EventType.PtzActivated) { }

        public static PtzActivatedEvent CreateInstance() { return new PtzActivatedEvent(); }
    }

    public class PtzStoppedEvent : Event
    {
        private PtzStoppedEvent() : base(EventType.PtzStopped) { }

        public static PtzStoppedEvent CreateInstance() { return new PtzStoppedEvent(); }
    }

    public class PtzZoomByUserStartedEvent : Event
    {
        private PtzZoomByUserStartedEvent() : base(EventType.PtzZoomByUserStarted) { }

        public static PtzZoomByUserStartedEvent CreateInstance() { return new PtzZoomByUserStartedEvent(); }
    }

    public class PtzZoomByUserStoppedEvent : Event
    {
        private PtzZoomByUserStoppedEvent() : base(EventType.PtzZoomByUserStopped) { }

        public static PtzZoomByUserStoppedEvent CreateInstance() { return new PtzZoomByUserStoppedEvent(); }
    }
}
