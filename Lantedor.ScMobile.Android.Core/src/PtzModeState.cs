using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Saved screen state for PTZ mode. Only the camera selection is persisted, as nested XML text.
    /// </summary>
    [XmlRoot("PtzModeState", IsNullable = false)]
    public class PtzModeState
    {
        [XmlElement("CameraSelectionPropertiesXml", IsNullable = false)]
        public string CameraSelectionPropertiesXml
        {
            // The XML form is built from CameraSelectionProperties on each read, so the two
            // properties always stay in step.
            get => EntitySelectionPropertiesHelper.XmlSerialize(CameraSelectionProperties);
            set => CameraSelectionProperties = EntitySelectionPropertiesHelper.XmlDeserialize(value) as CameraSelectionProperties;
        }

        /// <summary>
        /// The camera in PTZ mode, selected live (PTZ works on live video).
        /// </summary>
        [XmlIgnore]
        public IEntity Entity
        {
            get => CameraSelectionProperties?.Entity;
            set => CameraSelectionProperties = new CameraSelectionProperties(value, true, new DateTimeInformation(System.DateTime.MinValue, null));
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
