using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Helper class for saved entity selection properties
    /// </summary>
    public class SavedEntitySelectionProperties
    {

        /// <summary>
        /// Deserializes an object from string
        /// </summary>
        /// <param name="from">The serialized string</param>
        /// <returns>A deserialized SavedDoorSelectionProperties or SavedCameraSelectionProperties from a string</returns>
        public static ISavedEntitySelectionProperties Deserialize(string from)
        {
            // Malformed or empty input makes XDocument.Parse throw, so only well-formed XML
            // reaches the name check. The serializer below parses the string again.
            var root = XDocument.Parse(from).Root;

            var savedCameraSelectionproperty = typeof(SavedCameraSelectionProperties).GetTypeInfo();
            var savedDoorSelectionproperty = typeof(SavedDoorSelectionProperties).GetTypeInfo();

            DataContractAttribute cameraDataContract = savedCameraSelectionproperty.GetCustomAttributes(typeof(DataContractAttribute), false).FirstOrDefault() as DataContractAttribute;
            DataContractAttribute doorDataContract = savedDoorSelectionproperty.GetCustomAttributes(typeof(DataContractAttribute), false).FirstOrDefault() as DataContractAttribute;

            // The root element's local name is compared with each class's DataContract Name, so
            // these checks follow any change to those names. Any other root gives null.
            if (root.Name.LocalName == cameraDataContract.Name)
                return SerializationHelper.ParseXml<SavedCameraSelectionProperties>(from, SerializerType.DataContractSerializer);
            if (root.Name.LocalName == doorDataContract.Name)
                return SerializationHelper.ParseXml<SavedDoorSelectionProperties>(from, SerializerType.DataContractSerializer);

            return null;
        }

        /// <summary>
        /// Create a SavedDoorSelectionProperties or SavedCameraSelectionProperties from a IEntitySelectionProperties
        /// </summary>
        /// <param name="entitySelectionProperties">The entity selection properties to save</param>
        /// <returns>A newly created SavedDoorSelectionProperties or SavedCameraSelectionProperties containing the properties of the IEntitySelectionProperties</returns>
        public static ISavedEntitySelectionProperties From(IEntitySelectionProperties entitySelectionProperties)
        {
            if (entitySelectionProperties == null)
                return null;

            switch (entitySelectionProperties.Entity.EntityType)
            {
                case Entities.EntityType.Camera:
                    // The as cast yields null when the runtime type does not match the entity
                    // type, and From then returns null.
                    return SavedCameraSelectionProperties.From(entitySelectionProperties as CameraSelectionProperties);
                case Entities.EntityType.Door:
                    return SavedDoorSelectionProperties.From(entitySelectionProperties as DoorSelectionProperties);
                // Entity types other than camera and door are not saved.
                default:
                    return null;
            }
        }
    }
}
