/*
 * Serializable data-contract setting with one tracking flag, which a new instance turns on.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.iOS.Universal
{
    [DataContract]
    public class TrackingSetting
    {
        [DataMember]
        public bool IsTrackingEnabled { get; set; }

        public TrackingSetting()
        {
            IsTrackingEnabled = true;
        }
    }
}
