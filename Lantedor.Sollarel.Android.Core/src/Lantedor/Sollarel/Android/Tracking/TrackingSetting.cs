/*
 * Holds a data-contract-serializable flag for whether tracking is on, with a fixed store key, and
 * enables tracking by default when constructed directly.
 */
using System.Runtime.Serialization;
namespace Lantedor.Sollarel.Android.Tracking
{
    [DataContract]
    public class TrackingSetting
    {
        public static readonly string StoreKey = "TrackingSetting";

        [DataMember]
        public bool IsTrackingEnabled { get; set; }

        public TrackingSetting()
        {
            IsTrackingEnabled = true;
        }

        /// <summary>
        /// Returns a new instance carrying the same flag, so changing the copy leaves the original
        /// untouched.
        /// </summary>
        public TrackingSetting Clone()
        {
            bool isTrackingEnabledCopy = IsTrackingEnabled;

            return new TrackingSetting { IsTrackingEnabled = isTrackingEnabledCopy };
        }
    }
}
