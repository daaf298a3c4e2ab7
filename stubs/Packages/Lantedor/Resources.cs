// Stand-in for the maker's Lantedor.Resources library (localized string table of the mobile apps),
// not in the first commit. Holds the keys the mobile core uses, in English; every culture falls
// back to it.
using System.Collections.Generic;
using System.Globalization;

namespace Lantedor.Resources
{
    public enum Language
    {
        English,
        French,
        German,
        Italian,
        ChineseTraditional,
    }

    public static class LanguageExtensions
    {
        public static CultureInfo ToCultureInfo(this Language language) => language switch
        {
            Language.French => ResourcesProvider.FrenchCulture,
            Language.German => ResourcesProvider.GermanCulture,
            Language.Italian => ResourcesProvider.ItalianCulture,
            Language.ChineseTraditional => ResourcesProvider.TraditionalChineseCulture,
            _ => ResourcesProvider.EnglishCulture,
        };
    }

    public static class ResourceKeys
    {
        public const string STE_LABEL_NAME = nameof(STE_LABEL_NAME);
        public const string STE_MESSAGE_ERROR_CANNOT_BE_EMPTY = nameof(STE_MESSAGE_ERROR_CANNOT_BE_EMPTY);
        public const string STE_MESSAGE_ERROR_INVALID_FORMAT = nameof(STE_MESSAGE_ERROR_INVALID_FORMAT);
        public const string STE_MESSAGE_INFO_ALLOW_SIPELIA_CALLS = nameof(STE_MESSAGE_INFO_ALLOW_SIPELIA_CALLS);
        public const string STR_DESCRIPTION = nameof(STR_DESCRIPTION);
    }

    public static class ResourcesProvider
    {
        public static readonly CultureInfo EnglishCulture = new CultureInfo("en");
        public static readonly CultureInfo FrenchCulture = new CultureInfo("fr");
        public static readonly CultureInfo GermanCulture = new CultureInfo("de");
        public static readonly CultureInfo ItalianCulture = new CultureInfo("it");
        public static readonly CultureInfo TraditionalChineseCulture = new CultureInfo("zh-TW");

        public static CultureInfo CurrentCulture { get; set; } = EnglishCulture;

        private static readonly Dictionary<string, string> s_english = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["STR_OK"] = "OK",
            ["STE_LABEL_OK"] = "OK",
            ["STR_ERROR"] = "Error",
            ["STR_UNKNOWN"] = "Unknown",
            ["STR_DESCRIPTION"] = "Description",
            ["STR_HOST_UNREACHABLE"] = "The host is unreachable.",
            ["STR_CANCEL_LOGIN"] = "Cancel login",
            ["STR_SETTINGS"] = "Settings",
            ["STR_QUALITY_HIGH"] = "High",
            ["STR_QUALITY_MEDIUM"] = "Medium",
            ["STR_QUALITY_LOW"] = "Low",
            ["STE_LABEL_NAME"] = "Name",
            ["STE_LABEL_LATER"] = "Later",
            ["STE_LABEL_PERMISSION"] = "Permission",
            ["STE_LABEL_LOCATION"] = "Location",
            ["STE_LABEL_LOCATION_WHEN_IN_USE"] = "Location when in use",
            ["STE_LABEL_MICROPHONE"] = "Microphone",
            ["STE_LABEL_FROM"] = "From {0}",
            ["STE_LABEL_FROM_CONTACT_EXTENSION"] = "From {0} ({1})",
            ["STE_LABEL_INCOMING_CALLS"] = "Incoming calls",
            ["STE_LABEL_ONGOING_CALL"] = "Ongoing call",
            ["STE_MENU_RETURNTOCALL"] = "Return to call",
            ["STE_EVENT_TYPE_NAME_USERLOGON_FAILED"] = "User logon failed",
            ["STE_LABEL_PASSWORDSTRENGTH_UNKNOWN"] = "Unknown",
            ["STE_LABEL_PASSWORDSTRENGTH_VERYWEAK"] = "Very weak",
            ["STE_LABEL_PASSWORDSTRENGTH_WEAK"] = "Weak",
            ["STE_LABEL_PASSWORDSTRENGTH_FAIR"] = "Fair",
            ["STE_LABEL_PASSWORDSTRENGTH_STRONG"] = "Strong",
            ["STE_LABEL_PASSWORDSTRENGTH_VERYSTRONG"] = "Very strong",
            ["STE_MESSAGE_ERROR_CANNOT_BE_EMPTY"] = "cannot be empty",
            ["STE_MESSAGE_ERROR_INVALID_FORMAT"] = "invalid format",
            ["STE_MESSAGE_INFO_CANNOT_BE_USED"] = "These characters cannot be used: {0}",
            ["STE_MESSAGE_INFO_FIRST_CHARACTER_CANNOT_BE"] = "The first character cannot be: {0}",
            ["STE_MESSAGE_INFO_PERMISSION_REQUEST"] = "The application needs this permission to continue.",
            ["STE_MESSAGE_INFO_PERMISSION_SETTINGS_REDIRECT"] = "Grant the permission in the application settings.",
            ["STE_MESSAGE_INFO_PERMISSION_APP_CONFIGURATION"] = "The permission is disabled by the application configuration.",
            ["STE_MESSAGE_ERROR_APP_SANITY_UNKNOWNERROR"] = "The application cannot verify that this device is safe to use.",
            ["STE_MESSAGE_ERROR_APP_SANITY_ROOTEDDEVICE"] = "The application cannot run on a rooted device.",
            ["STE_MESSAGE_ERROR_APP_SANITY_ANTIDEBUGGINGPROTECTIONCOMPROMISED"] = "The application cannot run while a debugger is attached.",
            ["STE_MESSAGE_INFO_ALLOW_SIPELIA_CALLS"] = "Allow calls to reach this device.",
        };

        /// <summary>The text of the key; a key the table lacks is returned as is.</summary>
        public static string GetString(string key, bool throwWhenMissing = false)
        {
            if (key != null && s_english.TryGetValue(key, out var text))
                return text;
            if (throwWhenMissing)
                throw new KeyNotFoundException(key);
            return key;
        }
    }
}
