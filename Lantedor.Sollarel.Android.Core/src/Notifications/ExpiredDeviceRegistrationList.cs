/*
 * Keeps a first-in-first-out list of device registrations that round-trips through XmlSerializer.
 * The array property hands out a copy of the private list for writing and replaces its contents
 * when XML is read back. Enqueue appends at the tail, while Peek and the no-argument Dequeue work
 * on the head. Dequeue with an argument removes a chosen element wherever it sits.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    [XmlRootAttribute("ExpiredDeviceRegistrationList", IsNullable = false)]
    public class ExpiredDeviceRegistrationList
    {
        private readonly List<DeviceRegistration> m_deviceRegistrationList = new List<DeviceRegistration>();

        [XmlArray("DeviceRegistrations")]
        [XmlArrayItem(typeof(DeviceRegistration), ElementName = "DeviceRegistration")]
        public DeviceRegistration[] DeviceRegistrationListForSerialization
        {
            // Returns a new array each time, so edits to it never reach the list.
            get { return m_deviceRegistrationList.ToArray(); }
            set
            {
                // Clears first, so a deserialized array replaces any entries already present
                // instead of adding to them.
                m_deviceRegistrationList.Clear();
                m_deviceRegistrationList.AddRange(value);
            }
        }

        [XmlIgnore] public int Count => m_deviceRegistrationList.Count();


        public static ExpiredDeviceRegistrationList Deserialize(string from)
        {
            return SerializationHelper.ParseXml<ExpiredDeviceRegistrationList>(from, SerializerType.XmlSerializer);
        }

        public DeviceRegistration Dequeue()
        {
            if (m_deviceRegistrationList.Any())
            {
                var result = m_deviceRegistrationList.First();
                m_deviceRegistrationList.RemoveAt(0);
                return result;
            }

            // An empty queue yields null instead of throwing, like Peek.
            return null;
        }

        public void Dequeue(DeviceRegistration element)
        {
                // Removes the first entry equal to element. DeviceRegistration does not override
                // Equals, so the match is by reference, and an absent element changes nothing.
                m_deviceRegistrationList.Remove(element);
        }

        public void Enqueue(DeviceRegistration newRegistrationId)
        {
            m_deviceRegistrationList.Add(newRegistrationId);
        }

        public DeviceRegistration Peek()
        {
            if (!m_deviceRegistrationList.Any())
            {
                return null;
            }

            return m_deviceRegistrationList.First();
        }

        public string Serialize()
        {
            return SerializationHelper.ToXml(this, SerializerType.XmlSerializer).ToString();
        }
    }
}
