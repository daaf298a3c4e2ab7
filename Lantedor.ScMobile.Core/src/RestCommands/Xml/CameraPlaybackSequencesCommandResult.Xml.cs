/*
 * XmlSerializer mapping for an rsp reply listing video sequences. Each sequence item holds its
 * timeRange elements directly, without a wrapping element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("rsp", IsNullable = false)]
    public class CameraPlaybackSequencesCommandResultXml
    {
        [XmlArray("videoSequences")]
        [XmlArrayItem("sequence")]
        public List<VideoSequenceXml> VideoSequences { get; set; }
    }

    public class VideoSequenceXml
    {
        [XmlElement("timeRange")]
        public List<VideoSequenceTimeRangeXml> VideoSequenceTimeRanges { get; set; }
    }
}
