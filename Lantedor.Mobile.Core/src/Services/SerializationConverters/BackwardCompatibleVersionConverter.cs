using System;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lantedor.Mobile.Core.Services.SerializationConverters;

/// <inheritdoc cref="VersionConverter"/>
/// <summary>
/// A backward compatible converter that is able to read XML serialization of the Version class.
/// </summary>
public sealed class BackwardCompatibleVersionConverter : VersionConverter
{
	/// <inheritdoc />
	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		// Accepts either the plain string form or the older object form with separate Major,
		// Minor, Build and Revision members.
		switch (reader.TokenType)
		{
			case JsonToken.String:
			{
				return base.ReadJson(reader, objectType, existingValue, serializer);
			}

			// Major and Minor default to 0. Build and Revision are kept only if present and not
			// negative, so {"Major":1,"Minor":2,"Build":3} gives 1.2.3, and {"Major":1} or
			// {"Major":1,"Build":-1} gives 1.0.
			case JsonToken.StartObject:
				int? major = 0;
				int? minor = 0;
				int? build = null;
				int? revision = null;
				do
				{
					// Reads tokens until EndObject. Names other than the four known ones are
					// passed over.
					reader.Read();
					switch (reader.Value as string)
					{
						case "Major":
							reader.Read();
							major = GetInt(reader.Value);
							break;

						case "Minor":
							reader.Read();
							minor = GetInt(reader.Value);
							break;

						case "Build":
							reader.Read();
							build = GetInt(reader.Value);
							break;

						case "Revision":
							reader.Read();
							revision = GetInt(reader.Value);
							break;
					}
				}
				while (reader.TokenType != JsonToken.EndObject);

				StringBuilder sb = new StringBuilder();
				return build >= 0 ?
						revision >= 0 ? new Version(sb.AppendJoin('.', major, minor, build, revision).ToString()) : new Version(sb.AppendJoin('.', major, minor, build).ToString()) :
						new Version(sb.AppendJoin('.', major, minor).ToString());
		}

		// Reached for any other token, including Null.
		throw new SerializationException($"Unexpected token when reading Version. Expected 'string' or 'StartObject', got '{reader.TokenType}'");
	}

	/// <summary>
	/// Non-integer tokens become 0; wider integers are cast to int unchecked.
	/// </summary>
	private static int GetInt(object value) => value switch
	{
		int val   => val,
		uint val_ => (int)val_,
		long val_ => (int)val_,
		ulong val => (int)val,
		_ => 0
	};
}
