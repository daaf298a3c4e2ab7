/*
 * Serializes and deserializes objects as JSON or XML behind one service. Each call picks a new
 * serializer for the requested format, applies the caller's settings or the defaults, and logs and
 * rethrows any failure together with the type and format involved. JSON goes through
 * Newtonsoft.Json, with the shared settings mapped onto its formatting, object-creation and enum
 * options. XML goes through System.Xml.Serialization, which ignores those settings, and XML input
 * is read with DTDs prohibited and no resolver.
 */
using System.Runtime.Serialization;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// The serialization settings
/// </summary>
public sealed class SerializationSettings
{
    /// <summary>
    /// Gets or sets a value indicating whether the serialized output should be indented or not.
    /// </summary>
    /// <value>
    /// <c>true</c> if indented; otherwise, <c>false</c>.
    /// </value>
    public bool Indented { get; set; } = false;

    /// <summary>
    /// Gets or sets a value indicating whether enums are serialized as strings.
    /// </summary>
    /// <value>
    ///  <c>true</c> if enums as strings; otherwise, <c>false</c>.
    /// </value>
    public bool EnumsAsStrings { get; set; } = false;

	/// <summary>
	/// Gets or sets the creation mode (Reuse or Replace ).
	/// </summary>
	/// <value>
	/// The object creation mode .
	/// </value>
	public ObjectCreationHandling ObjectCreationHandling { get; set; } = ObjectCreationHandling.Replace;
}

internal sealed class SerializationService( ILogger<SerializationService> logger) : ISerializationService
{
    private readonly ILogger _logger = logger;

    /// <inheritdoc />
    public string SerializeObject<T>(T instance, SerializationFormat format = SerializationFormat.Json, SerializationSettings? settings = null)
    {
        // The null check runs before the try, so this exception is thrown without being logged.
        if (instance is null)
        {
            throw new SerializationException("Unable to serialize a null object");
        }

        string? result = null;

        try
        {
            // An unknown format throws InvalidOperationException inside the try, so that case is
            // logged before it is rethrown.
            result = GetObjectSerializer(format).SerializeObject(instance, settings ?? new SerializationSettings());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred while serializing an object of type {type} to {format}", typeof(T), format);
            // A bare throw rethrows the original exception with its stack trace intact.
            throw;
        }

        return result;
    }

    /// <inheritdoc />
    public T DeserializeObject<T>(string content, SerializationFormat format = SerializationFormat.Json, SerializationSettings? settings = null)
    {
        // When deserialization yields null and T is a non-nullable value type, this cast throws
        // NullReferenceException; for reference types the null passes through.
        return (T)DeserializeObject(content, typeof(T), format, settings);
    }

    /// <inheritdoc />
    public object? DeserializeObject(string content, Type objectType, SerializationFormat format = SerializationFormat.Json, SerializationSettings? settings = null)
    {
        // Like serialization, null content is rejected before the try and is not logged.
        if (content is null)
        {
            throw new SerializationException("Unable to deserialize a null object");
        }

        object? result = null;

        try
        {
            result = GetObjectSerializer(format).DeserializeObject(content, objectType, settings ?? new SerializationSettings());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred while deserializing an object of type {type} to {format}", objectType, format);
            throw;
        }

        return result;
    }

    /// <summary>
    /// Serializers hold no state, so a new one per call keeps calls independent.
    /// </summary>
    private ISerializer GetObjectSerializer(SerializationFormat format)
    {
        return format switch
        {
            SerializationFormat.Json => new JsonSerializer(),
            SerializationFormat.Xml  => new XmlSerializer(),
            _                        => throw new InvalidOperationException($"No serializer is specified to handle serialization format {format}")
        };
    }

    private interface ISerializer
    {
        string? SerializeObject<T>(T instance, SerializationSettings settings);

        T DeserializeObject<T>(string? content, SerializationSettings settings);

        object? DeserializeObject(string? content, Type objectType, SerializationSettings settings);
    }

    private sealed class JsonSerializer : ISerializer
    {
        public string SerializeObject<T>(T instance, SerializationSettings settings)
        {
            var jsonSettings = GetJsonSettings(settings);

            return Newtonsoft.Json.JsonConvert.SerializeObject(instance, jsonSettings);
        }

        private Newtonsoft.Json.JsonSerializerSettings GetJsonSettings(SerializationSettings settings)
        {
            var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();

            jsonSettings.Formatting = settings.Indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            // The enum is mapped value by value, and any value outside the three falls back to
            // Auto. With the default settings this is Replace, so Newtonsoft creates new objects
            // and collections instead of filling ones that already exist on the target.
            jsonSettings.ObjectCreationHandling = settings.ObjectCreationHandling switch
            {
                ObjectCreationHandling.Auto => Newtonsoft.Json.ObjectCreationHandling.Auto,
                ObjectCreationHandling.Reuse => Newtonsoft.Json.ObjectCreationHandling.Reuse,
                ObjectCreationHandling.Replace => Newtonsoft.Json.ObjectCreationHandling.Replace,
                _ => Newtonsoft.Json.ObjectCreationHandling.Auto,
            };

            if (settings.EnumsAsStrings)
            {
                // Without this converter Newtonsoft writes enums as their numeric values.
                jsonSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            }

            return jsonSettings;
        }

        public T DeserializeObject<T>(string? content, SerializationSettings settings)
        {
            return (T)DeserializeObject(content, typeof(T), settings);
        }

        public object? DeserializeObject(string? content, Type objectType, SerializationSettings settings)
        {
            var jsonSettings = GetJsonSettings(settings);

            return Newtonsoft.Json.JsonConvert.DeserializeObject(content, objectType, jsonSettings);
        }
    }

    private sealed class XmlSerializer : ISerializer
    {
        public string? SerializeObject<T>(T instance, SerializationSettings settings)
        {
            // The XML mapping is built from T, not from the instance's runtime type, so a derived
            // instance serializes only when T's mapping declares that type.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            // Because the output goes to a StringWriter, the XML declaration states a UTF-16
            // encoding.
            using var writer = new StringWriter();
            serializer.Serialize(writer, instance!);
            return writer.ToString();
        }

        public T DeserializeObject<T>(string? content, SerializationSettings settings)
        {
            return (T)DeserializeObject(content, typeof(T), settings);
        }

        public object? DeserializeObject(string? content, Type objectType, SerializationSettings settings)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(objectType);

            // The service has already rejected null content, so the null-forgiving operator holds
            // on that path.
            using var stringReader = new StringReader(content!);
            // With DTDs prohibited and no resolver set, a document containing a DTD throws instead
            // of having its entities expanded or external resources fetched.
            using var reader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            return serializer.Deserialize(reader);
        }
    }
}
