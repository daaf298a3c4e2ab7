/*
 * Converts selection properties to and from an XML string. Writing uses the SelectionProperties
 * format, which stores the entity as an escaped XML string inside an entity element. Reading tries
 * that format first. On any exception it falls back to the older entitySelectionProperties layout,
 * which only describes cameras. Input that cannot be used gives null.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core {
    public class EntitySelectionPropertiesHelper {
        [XmlRoot("SelectionProperties", IsNullable = false)]
        public class InnerXmlModelSelectionProperty {
            [XmlElement("entity")]
            public string Entity { get; set; }

            [XmlElement("isLive")]
            public bool IsLive { get; set; }

            [XmlElement("timestamp")]
            public DateTime Timestamp { get; set; }
        }

        const string EntitySelectionPropertiesRootName = "SelectionProperties";

        public static IEntitySelectionProperties XmlDeserialize(string xml) {
            // Try to deserialize the current format which uses SelectionProperties as a root
            try {
                var innerModelSelectionProperty = xml.ParseXml<InnerXmlModelSelectionProperty>();

                // The inner entity string is deserialized separately, and its EntityType decides
                // which selection class is built.
                var entity = EntityModelSerializationHelper.XmlDeserialize(innerModelSelectionProperty.Entity);
                if (entity.EntityType == EntityType.Camera) {
                    // Only the timestamp is restored: the second DateTimeInformation argument is
                    // null and isOverview is always false, because the format stores neither.
                    return new CameraSelectionProperties(entity, innerModelSelectionProperty.IsLive, new DateTimeInformation(innerModelSelectionProperty.Timestamp, null), isOverview: false);
                }

                if (entity.EntityType == EntityType.Door) {
                    return new DoorSelectionProperties(entity, innerModelSelectionProperty.IsLive);
                }

                // Any other entity type gives null here without trying the legacy format, since no
                // exception was thrown.
                return null;

            } catch {
                // If fails, try to deserialize the legacy format to port the data between previous version and current
                try {
                    // Any parse or navigation error below is caught, logged and turned into null.
                    var element = XDocument.Parse(xml).Root;

                    if (null != element) {
                        if (!element.Name.LocalName.Equals("entitySelectionProperties")) {
                            // Invalid structure
                            return null;
                        }

                        // Deserialize the Entity
                        var entityRootName = typeof(CameraXml).GetCustomTypeAttribute<XmlRootAttribute>().ElementName;
                        // The first descendant must be the camera element, whose expected name is
                        // read from CameraXml's XmlRoot attribute.
                        if (!element.Descendants().First().Name.LocalName.Equals(entityRootName)) {
                            // Invalid structure
                            return null;
                        }
                        var entity = EntityModelSerializationHelper.XmlDeserialize(element.Descendants().First().ToString());

                        // Assuming there is only 2 attributes in this class
                        var streamSettings = element.Descendants().First().ElementsAfterSelf().First();
                        // isLive and the time are read by attribute position, not by name, and the
                        // date is parsed by Convert using the current culture.
                        var isLive = Convert.ToBoolean(streamSettings.FirstAttribute.Value);
                        var time = Convert.ToDateTime(streamSettings.FirstAttribute.NextAttribute.Value);


                        // The legacy layout only ever yields camera selections.
                        return new CameraSelectionProperties(entity, isLive, new DateTimeInformation(time, null), isOverview: false);
                    }
                } catch (Exception ex) {
                    Logger.TraceError(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Cameras are written together with their last time.
        /// </summary>
        public static string XmlSerialize(IEntitySelectionProperties entitySelectionProperty) {
            if (entitySelectionProperty is CameraSelectionProperties cameraSelectionProperty) {
                var innerModelSelectionProperty = new InnerXmlModelSelectionProperty {
                    IsLive = cameraSelectionProperty.IsLive,
                    Timestamp = cameraSelectionProperty.LastTimeInformation.DateTime,
                    Entity = EntityModelSerializationHelper.XmlSerialize(cameraSelectionProperty.Entity)
                };
                return innerModelSelectionProperty.ToXml().ToString();
            }

            if (entitySelectionProperty is DoorSelectionProperties doorSelectionProperty) {
                // Doors carry no time, so Timestamp is written as DateTime's default value and
                // reads back as that value.
                var innerModelSelectionProperty = new InnerXmlModelSelectionProperty {
                    IsLive = doorSelectionProperty.IsLive,
                    Entity = EntityModelSerializationHelper.XmlSerialize(doorSelectionProperty.Entity)
                };
                return innerModelSelectionProperty.ToXml().ToString();
            }

            // Any other implementation is not serialized and gives null.
            return null;
        }
    }
}
