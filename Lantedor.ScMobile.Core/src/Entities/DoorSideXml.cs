/*
 * XML-serializable form of a door side, read from a doorside element whose id, online flag, name
 * and total are attributes. Unlike the camera and door XML types, online here is a bool attribute
 * rather than a value derived from a status string. AttachedEntities is ignored by the serializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [XmlRoot("doorside", IsNullable = false)]
    public class DoorSideXml
    {
        #region Fields

        /// <summary>
        /// Name strings for the doorside markup. The serializer attributes below use their own
        /// literals, so changing these fields alone does not change what is serialized.
        /// </summary>
        public static String GuidAttribute = "guid";
        public static String TotalAttribute = "total";
        public static String StatusElement = "status";
        public static String NameElement = "name";
        public static String AttachedEntitiesElement = "attachedentities";
        public static String StatusOnline = "online";

        #endregion

        #region Properties

        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("online")]
        public bool IsOnline { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("total")]
        public int TotalEntities { get; set; }

        [XmlIgnore]
        public List<CameraXml> AttachedEntities { get; set; }
        #endregion

        #region Constructors

        public DoorSideXml()
        {
        }

        public DoorSideXml(Guid guid, bool isOnline, string name, int total, List<CameraXml> attachedEntities)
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
