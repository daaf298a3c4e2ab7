using Lantedor.Mobile.Core;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// This enum matches the list of entities found in ScServerAPI RestCommand for rests/v1/list/entities
    /// it should be a part of data contract to be used in other data contract,
    /// this enum is just a specific list of accepted values to be handle by the context of this caching database,
    /// please use Lantedor.ScMobile.Core.Entities.EntityType to see complete list
    /// the string value is the value that will be serialised / deserialise in database
    /// </summary>
    [DataContract]
    public enum EntityTypeDal
    {
        /// <summary>
        /// Unknown entities
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "unknown")]
        Unknown,
        /// <summary>
        /// Each StringValue must match EntityType, since values are converted by name between the
        /// two enums.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "camera")]
        Camera,
        /// <summary>
        /// The string form is what the cache database stores, so changing it orphans existing rows.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "area")]
        Area,
        /// <summary>
        /// Member order fixes the underlying integer, so new members belong at the end.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "door")]
        Door,
        /// <summary>
        /// DoorSide is written without a separator and must stay that way to match the server list.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "doorside")]
        DoorSide,
        /// <summary>
        /// Alarm is the last member shared with EntityType.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "alarm")]
        Alarm
    }
}
