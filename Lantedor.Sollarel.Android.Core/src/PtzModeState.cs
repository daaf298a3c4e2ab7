/*
 * XML form of the PTZ screen's camera selection. CameraSelectionProperties is skipped by the
 * serializer and travels instead as an XML string element built by
 * CameraSelectionPropertiesHelper, so Serialize and Deserialize round-trip it as text.
 */
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.Sollarel.Android.Core
{
    [XmlRoot("PtzModeState", IsNullable = false)]
    public class PtzModeState
    {
        /// <summary>
        /// The getter serializes on every read and the setter parses on every write; this is the
        /// only property the XML serializer handles.
        /// </summary>
        [XmlElement("CameraSelectionPropertiesXml", IsNullable = false)]
        public string CameraSelectionPropertiesXml
        {
            get => CameraSelectionPropertiesHelper.XmlSerialize(CameraSelectionProperties);
            set => CameraSelectionProperties = CameraSelectionPropertiesHelper.XmlDeserialize(value);
        }

        [XmlIgnore]
        public CameraSelectionProperties CameraSelectionProperties { get; set; }

        public static PtzModeState Deserialize(string from)
        {
            return SerializationHelper.ParseXml<PtzModeState>(@from);
        }

        public string Serialize()
        {
            return SerializationHelper.ToXml(this).ToString();
        }
    }
}
