using Lantedor.Mobile.Core;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// Represents the list of entities.
    /// </summary>
    [DataContract]
    public enum EntityType
    {
        /// <summary>
        /// Unknown entities
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "unknown")]
        Unknown,

        /// <summary>
        /// Represents a Camera entity.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "camera")]
        Camera,

        /// <summary>
        /// Represents an Area entity.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "area")]
        Area,

        /// <summary>
        /// Represents a Door entity.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "door")]
        Door,

        /// <summary>
        /// Represents a DoorSide entity.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "doorside")]
        DoorSide,

        /// <summary>
        /// Represents an Alarm entity.
        /// </summary>
        [EnumMember]
        [StringValue(StringValue = "alarm")]
        Alarm,

        // Entity kinds Lantedor.ScMobile.Android.Core's lists name beside the ones above; the mobile server sends none of them.
        Server, IOLinkable, Archive, Exit, LogicalView
    }
}
