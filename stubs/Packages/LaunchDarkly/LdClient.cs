// Stand-in for the LaunchDarkly.ClientSdk package (feature flags from the LaunchDarkly cloud), not
// served here. No cloud is reached: the flags of the mobile key are read from a local JSON file
// ({"flagKey": value, ...}) named by the environment variable LAUNCHDARKLY_DATA_FILE, the way the
// SDK's file data source does. Only the members the mobile core calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace LaunchDarkly.Sdk
{
    public enum LdValueType { Null, Bool, Number, String, Array, Object }

    public readonly struct LdValue
    {
        private readonly JsonElement? m_element;

        private LdValue(JsonElement element) { m_element = element; }

        public static LdValue Null => default;

        public static LdValue Of(JsonElement element) => element.ValueKind == JsonValueKind.Null ? Null : new LdValue(element.Clone());

        public bool IsNull => m_element == null;

        public LdValueType Type => m_element?.ValueKind switch
        {
            JsonValueKind.True or JsonValueKind.False => LdValueType.Bool,
            JsonValueKind.Number => LdValueType.Number,
            JsonValueKind.String => LdValueType.String,
            JsonValueKind.Array => LdValueType.Array,
            JsonValueKind.Object => LdValueType.Object,
            _ => LdValueType.Null,
        };

        public bool AsBool => Type == LdValueType.Bool && m_element.Value.GetBoolean();

        public string ToJsonString() => m_element?.GetRawText() ?? "null";
    }

    public sealed class User
    {
        private User(string key) { Key = key; }

        public string Key { get; }

        public static User WithKey(string key) => new User(key);
    }
}

namespace LaunchDarkly.Sdk.Client
{
    using LaunchDarkly.Sdk.Client.Interfaces;

    public sealed class ConfigurationBuilder
    {
        public enum AutoEnvAttributes { Enabled, Disabled }
    }

    public sealed class Configuration
    {
        private Configuration(string mobileKey) { MobileKey = mobileKey; }

        public string MobileKey { get; }

        public static Configuration Default(string mobileKey, ConfigurationBuilder.AutoEnvAttributes autoEnvAttributes) => new Configuration(mobileKey);
    }

    public sealed class LdClient : ILdClient
    {
        public const string DataFileVariable = "LAUNCHDARKLY_DATA_FILE";

        private readonly Dictionary<string, LdValue> m_flags = new Dictionary<string, LdValue>();

        private LdClient(Configuration configuration, User user)
        {
            // Flags come from the file whatever the mobile key and user; the real client gets them
            // for the user from the LaunchDarkly service.
            var path = Environment.GetEnvironmentVariable(DataFileVariable);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                using var document = JsonDocument.Parse(File.ReadAllText(path));
                foreach (var property in document.RootElement.EnumerateObject())
                    m_flags[property.Name] = LdValue.Of(property.Value);
                Initialized = true;
            }
        }

        public static LdClient Instance { get; private set; }

        public bool Initialized { get; }

        /// <summary>Creates the process-wide client; the timeout is not waited on, the data is local.</summary>
        public static LdClient Init(Configuration configuration, User user, TimeSpan maxWaitTime)
        {
            Instance = new LdClient(configuration, user);
            return Instance;
        }

        public bool BoolVariation(string key, bool defaultValue = false) =>
            m_flags.TryGetValue(key, out var value) && value.Type == LdValueType.Bool ? value.AsBool : defaultValue;

        public LdValue JsonVariation(string key, LdValue defaultValue) =>
            m_flags.TryGetValue(key, out var value) ? value : defaultValue;

        public IDictionary<string, LdValue> AllFlags() => new Dictionary<string, LdValue>(m_flags);

        public void Dispose()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}

namespace LaunchDarkly.Sdk.Client.Interfaces
{
    using System.Collections.Generic;

    public interface ILdClient : IDisposable
    {
        bool Initialized { get; }
        bool BoolVariation(string key, bool defaultValue = false);
        LdValue JsonVariation(string key, LdValue defaultValue);
        IDictionary<string, LdValue> AllFlags();
    }
}
