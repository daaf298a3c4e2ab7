/*
 * Data-contract model of one side of a door, serialized as DoorSideModel. It holds the side's id,
 * name, online flag, a total count and the cameras attached to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "DoorSideModel", Namespace = "")]
    public class DoorSide
    {
        #region Properties

        [DataMember(Name = "AttachedEntities")]
        public List<Camera> AttachedEntities { get; set; }

        [DataMember(Name = "Guid")]
        public Guid Guid { get; set; }

        [DataMember(Name = "IsOnline")]
        public bool IsOnline { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Set independently of AttachedEntities, so it need not equal that list's count.
        /// </summary>
        [DataMember(Name = "TotalEntities")]
        public int TotalEntities { get; set; }

        #endregion

        #region Constructors

        public DoorSide()
        {
        }

        /// <summary>
        /// Stores the given list itself, not a copy.
        /// </summary>
        public DoorSide(Guid guid, bool isOnline, string name, int total, List<Camera> attachedEntities)
        {
            Guid = guid;
            IsOnline = isOnline;
            Name = name;
            TotalEntities = total;
            AttachedEntities = attachedEntities;
        }

        #endregion
    }
}
