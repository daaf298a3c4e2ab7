/*
 * Plain model of a door event with an optional door side, name and details text, a time, time zone
 * data and image bytes; it has no XML attributes and is filled through its constructor or its
 * setters.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    public class DoorEvent
    {
        public string Details { get; set; }

        public Guid? DoorSide { get; set; }

        /// <summary>
        /// The array is stored by reference, so later changes to the caller's array show through
        /// here.
        /// </summary>
        public byte[] Image { get; set; }

        public string Name { get; set; }

        public DateTime TimeStamp { get; set; }

        public string TimezoneAbbreviation { get; set; }

        public int TimezoneOffset { get; set; }

        public DoorEvent()
        {
        }

        public DoorEvent(Guid? doorSide, string name, string details, DateTime timeStamp, string timezoneAbbreviation, int timezoneOffset, byte[] image)
        {
            DoorSide = doorSide;
            Name = name;
            Details = details;
            TimeStamp = timeStamp;
            TimezoneAbbreviation = timezoneAbbreviation;
            TimezoneOffset = timezoneOffset;
            Image = image;
        }
    }
}
