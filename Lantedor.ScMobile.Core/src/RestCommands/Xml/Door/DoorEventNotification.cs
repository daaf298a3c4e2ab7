/*
 * Pairs a door entity with one of its events, set through the constructor or the public setters.
 */
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    public class DoorEventNotification
    {
        public Entities.Door Door { get; set; }

        public DoorEvent Event { get; set; }

        public DoorEventNotification()
        {
        }

        public DoorEventNotification(Entities.Door door, DoorEvent @event)
        {
            Door = door;
            Event = @event;
        }
    }
}
