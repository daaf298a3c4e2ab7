/*
 * Converts objects to and from JSON with Json.NET, and to and from XML with XmlSerializer or
 * DataContractSerializer. Both JSON methods cap nesting at 32 levels, log a warning for the
 * failing object and let the exception reach the caller. The XML methods pick a serializer from
 * the requested SerializerType and from whether the type carries [DataContract]. ParseXml hands
 * the parsed element to XmlExtensions for the deserialization itself.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lantedor.Mobile.Core.Data
{
    public static class SerializationHelper
    {
        public static T ParseJson<T>(string data) {
            if (data == null) {
                throw new ArgumentNullException(nameof(data));
            }
            if (data == string.Empty) {
                throw new ArgumentException(nameof(data));
            }

            // MaxDepth 32 makes Json.NET throw once the input nests deeper than 32 levels.
            return JsonConvert.DeserializeObject<T>(
                data, 
                new JsonSerializerSettings
                {
                    MaxDepth = 32,
                    Error = (sender, args) => {
                        // Json.NET calls this handler again for each enclosing object as the error
                        // propagates, so comparing with OriginalObject logs the error once, at the
                        // object where it happened.
                        if (args.CurrentObject == args.ErrorContext.OriginalObject) {
                            Logger.TraceWarning("Error from JsonConvert.DeserializeObject in SerializationHelper.ParseJson. " + args.ErrorContext.Error.Message);
                        } 
                        // Leaving the error unhandled makes DeserializeObject rethrow it, so
                        // callers get the exception rather than a partially filled result.
                        args.ErrorContext.Handled = false;
                    }
                });
        }

        public static T ParseXml<T>(this string data, SerializerType serializerType = default) where T : class {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            if (data == string.Empty) {
                throw new ArgumentException("data");
            }

            // XElement.Parse throws XmlException on malformed text before any serializer is
            // chosen.
            XElement element = XElement.Parse(data);
            // A type without [DataContract] (a payload with an XmlRoot, an array) always goes through
            // XmlSerializer, whatever serializer is asked for.
            switch (typeof(T).IsDefined(typeof(DataContractAttribute), false) ? serializerType : SerializerType.SystemXml) {
                case SerializerType.SystemXml:
                    return element.ConvertToXmlObject<T>();
                default:
                    return element.ConvertToDataContractObject<T>();
            }
        }

        public static string ToJson<T>(T value) where T : class {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            return JsonConvert.SerializeObject(
                    value, 
                    new JsonSerializerSettings
                    {
                        MaxDepth = 32,
                        Error = (sender, args) => {
                            if (args.CurrentObject == args.ErrorContext.OriginalObject) {
                                Logger.TraceWarning("Error from JsonConvert.SerializeObject in SerializationHelper.ToJson. " + args.ErrorContext.Error.Message);
                            } 
                            args.ErrorContext.Handled = false;
                        }
                    });
        }

        public static XElement ToXml<T>(this T value, SerializerType serializerType = default) where T : class {
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            var buffer = new StringBuilder();
            XElement element;

            // XmlSerializer is used when it is asked for or when the type has no [DataContract].
            // Only a [DataContract] type with another SerializerType reaches
            // DataContractSerializer.
            if (serializerType == SerializerType.SystemXml || !typeof(T).IsDefined(typeof(DataContractAttribute), false)) {
                
                var ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add("", "");

                var xmlSerializer = new XmlSerializer(typeof(T));
                using (var xmlWriter = XmlWriter.Create(buffer)) {
                    xmlSerializer.Serialize(xmlWriter, value, ns);
                    // Flush pushes the writer's buffered output into the StringBuilder before it
                    // is read; parsing earlier could see truncated XML.
                    xmlWriter.Flush();
                    element = XElement.Parse(buffer.ToString());
                }
            } else {
                var serializer = new DataContractSerializer(typeof(T));

                using (var writer = XmlWriter.Create(buffer)) {
                    serializer.WriteObject(writer, value);
                    writer.Flush();
                    element = XElement.Parse(buffer.ToString());
                }
            }

            return element;
        }
    }
}
