/*
 * XML body for a start-recording request, serialized as a startRecording root that holds a single
 * force element with the boolean flag.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Camera
{
    [XmlRoot("startRecording")]
    public class CameraStartRecordingPayloadXml
    {
        [XmlElement("force", IsNullable = false)]
        public bool Force { get; set; }

        public CameraStartRecordingPayloadXml()
        { }

        public CameraStartRecordingPayloadXml(bool force)
        {
            Force = force;
        }
    }
}
