/*
 * Defines the stored record of one favorite entity, serialized with DataContractSerializer under
 * the member names given here. KnownType lets a CameraFavorite inside a List<Favorite> be written
 * and read back as a CameraFavorite.
 */
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    [DataContract]
    [KnownType(typeof(CameraFavorite))]
    public class Favorite
    {
        [DataMember(Name = "EntityType")]
        public EntityType EntityType { get; set; }

        /// <summary>
        /// Camera specific optional extra info.
        /// </summary>
        [DataMember(Name = "ExtraInfo")]
        public Dictionary<string, string> ExtraInfo { get; set; }

        [DataMember(Name = "Guid")]
        public Guid Guid { get; set; }

        [DataMember(Name = "IsShared")]
        public bool IsShared { get; set; }

        [DataMember(Name = "IsSharedOverride")]
        public bool IsSharedOverride { get; set; }

        [DataMember(Name = "IsSynchronized")]
        public bool IsSynchronized { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Starts ExtraInfo empty for newly built objects. The DataContractSerializer does not run
        /// constructors, so a deserialized instance gets ExtraInfo only from the stored data.
        /// </summary>
        public Favorite()
        {
            ExtraInfo = new Dictionary<string, string>();
        }
    }
}
