/*
 * Converts CameraSelectionProperties to and from XML strings. The selectors use these strings as
 * the elements of the string array they save and restore as state, so the two methods must stay
 * symmetric.
 */
using System;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraSelectionPropertiesHelper
    {
        #region Public Methods

        /// <summary>
        ///     Deserialize an EntitySelectionProperties
        /// </summary>
        /// <param name="xml">XML</param>
        public static CameraSelectionProperties XmlDeserialize(string xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            // XDocument.Parse throws an XmlException when the text is not well-formed XML.
            var xDocument = XDocument.Parse(xml);
            var rootElement = xDocument.Root;
            // The root element as a whole is mapped to the object, so a serialized item must be a
            // complete document.
            return rootElement?.ConvertToXmlObject<CameraSelectionProperties>();
        }

        /// <summary>
        ///     Serialize an EntitySelectionProperties
        /// </summary>
        /// <param name="entitySelectionProperty">Entity selectionproperties to serialize</param>
        public static string XmlSerialize(CameraSelectionProperties entitySelectionProperty)
        {
            // Returns the XML text of the object; XmlDeserialize reads this text back.
            return entitySelectionProperty.ToXml().ToString();
        }

        #endregion
    }
}
