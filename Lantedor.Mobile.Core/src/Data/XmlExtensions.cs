/*
 * Deserializes an XElement into an object with either DataContractSerializer or XmlSerializer. The
 * generic converters delegate to the Type-based ones. Those build a new serializer for the type on
 * each call and pass it to the matching DeserializeFromXElement overload, which reads through a
 * reader created over the element. Every method throws ArgumentNullException on a null argument.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Lantedor.Mobile.Core.Data
{
    public static class XmlExtensions
    {
        internal static XmlReaderSettings ReaderSettings { get; private set; }
        internal static XmlWriterSettings WriterSettings { get; private set; }

        /// <summary>
        /// The reader settings skip comments and close their input; the writer settings produce
        /// indented UTF-8 with an XML declaration and close their output.
        /// </summary>
        static XmlExtensions() {
            ReaderSettings = new XmlReaderSettings
            {
                IgnoreComments = true,
                CloseInput = true,
            };

            WriterSettings = new XmlWriterSettings
            {
                OmitXmlDeclaration = false,
                Indent = true,
                Encoding = Encoding.UTF8,
                NewLineOnAttributes = false,
                CloseOutput = true,
            };
        }

        public static T ConvertToDataContractObject<T>(this XElement element) where T : class {
            if (element == null) {
                throw new ArgumentNullException("element");
            }

            // The as T cast yields null rather than throwing when the deserialized object is not a
            // T.
            return element.ConvertToDataContractObject(typeof(T)) as T;
        }

        public static object ConvertToDataContractObject(this XElement element, Type type) {
            if (element == null) {
                throw new ArgumentNullException("element");
            }
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            // DataContractSerializer.ReadObject requires the element's name and namespace to match
            // the type's data contract, and throws SerializationException otherwise.
            return new DataContractSerializer(type).DeserializeFromXElement(element);
        }

        public static T ConvertToXmlObject<T>(this XElement element) where T : class {
            if (element == null) {
                throw new ArgumentNullException("element");
            }

            return element.ConvertToXmlObject(typeof(T)) as T;
        }

        public static object ConvertToXmlObject(this XElement element, Type type) {
            if (element == null) {
                throw new ArgumentNullException("element");
            }
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            // XmlSerializer throws InvalidOperationException when the root element does not match
            // the root that the type expects.
            return new XmlSerializer(type).DeserializeFromXElement(element);
        }

        public static object DeserializeFromXElement(this DataContractSerializer serializer, XElement element) {
            if (serializer == null) {
                throw new ArgumentNullException("serializer");
            }
            if (element == null) {
                throw new ArgumentNullException("element");
            }

            object response = null;

            // CreateReader exposes only this element and its descendants, and the using block
            // disposes the reader even when ReadObject throws.
            using (var reader = element.CreateReader()) {
                response = serializer.ReadObject(reader);
            }

            return response;
        }

        public static object DeserializeFromXElement(this XmlSerializer serializer, XElement element) {
            if (serializer == null) {
                throw new ArgumentNullException("serializer");
            }
            if (element == null) {
                throw new ArgumentNullException("element");
            }

            object response;

            using (var reader = element.CreateReader()) {
                response = serializer.Deserialize(reader);
            }

            return response;
        }
    }
}
