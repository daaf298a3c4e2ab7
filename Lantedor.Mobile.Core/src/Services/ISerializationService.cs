/*
 * Serializes to and deserializes from strings, generically or by runtime Type. In every method the
 * format defaults to Json and the settings default to null.
 */
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface ISerializationService
    {
        string SerializeObject<T>(T instance, SerializationFormat format = SerializationFormat.Json, SerializationSettings settings = null);
        T DeserializeObject<T>(string content, SerializationFormat format = SerializationFormat.Json, SerializationSettings settings = null);
        object DeserializeObject(string content, Type objectType, SerializationFormat format = SerializationFormat.Json, SerializationSettings settings = null);
    }
}
