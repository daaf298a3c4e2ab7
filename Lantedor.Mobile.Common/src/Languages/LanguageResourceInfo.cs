using System;
using System.Runtime.Serialization;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Common
{
    /// <summary>A text to show in the reader's language: a language resource id and the values put into it.</summary>
    [Serializable]
    public class LanguageResourceInfo
    {
        public LanguageResourceInfo(int languageResourceCode, params object[] parameters)
        {
            LanguageResourceCode = languageResourceCode;
            // new LanguageResourceInfo(id, null) binds null to the array and gets an empty one.
            // Passing (object)null instead gives one null parameter.
            Parameters = parameters ?? new object[0];
        }

        public int LanguageResourceCode { get; private set; }

        public object[] Parameters { get; private set; }

        /// <summary>The text in the first of the user's languages that has it (else the default language).</summary>
        public string GetErrorMessage(string[] userLanguages)
        {
            // Kept when the list is null or empty, or when no listed language names a known
            // culture.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            if (userLanguages != null)
            {
                foreach (string language in userLanguages)
                {
                    try
                    {
                        // An entry like "fr-CA;q=0.8" is cut to "fr-CA". Weights are ignored, and
                        // the list order is the preference. A name that is not a culture throws
                        // CultureNotFoundException, which is an ArgumentException, and the next
                        // entry is tried.
                        culture = System.Globalization.CultureInfo.GetCultureInfo(language.Split(';')[0].Trim());
                        break;
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return ToString(culture);
        }

        public string ToString(System.Globalization.CultureInfo culture)
        {
            return StringManager.GetString(culture, LanguageResourceCode, Parameters);
        }

        public override string ToString()
        {
            return ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>An exception whose message is a language resource.</summary>
    [Serializable]
    public class ExceptionWithLanguageResourceInfo : Exception
    {
        /// <summary>
        /// LanguageResourceInfo stays null.
        /// </summary>
        public ExceptionWithLanguageResourceInfo()
        {
        }

        public ExceptionWithLanguageResourceInfo(LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo == null ? null : languageResourceInfo.ToString())
        {
            LanguageResourceInfo = languageResourceInfo;
        }

        public ExceptionWithLanguageResourceInfo(LanguageResourceInfo languageResourceInfo, Exception innerException)
            : base(languageResourceInfo == null ? null : languageResourceInfo.ToString(), innerException)
        {
            LanguageResourceInfo = languageResourceInfo;
        }

        protected ExceptionWithLanguageResourceInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            LanguageResourceInfo = (LanguageResourceInfo)info.GetValue("LanguageResourceInfo", typeof(LanguageResourceInfo));
        }

        public LanguageResourceInfo LanguageResourceInfo { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The parameters travel with it, so each must itself be serializable.
            info.AddValue("LanguageResourceInfo", LanguageResourceInfo);
        }
    }

    /// <summary>The session and device store failed, or refused (licence).</summary>
    [Serializable]
    public class MobileStoreException : ExceptionWithLanguageResourceInfo
    {
        public MobileStoreException(LanguageResourceInfo languageResourceInfo)
            : base(languageResourceInfo)
        {
        }

        protected MobileStoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Ids of the texts of shared messages (health, SSL).</summary>
    public enum SharedResource
    {
        /// <summary>
        /// These numbers are resource ids, so changing one changes which text is shown.
        /// </summary>
        CertificateNotFound = 1500,
        CertificateNotValid = 1501,
        SelfSignedCertificateUsed = 1502,
        UnhandledErrorInSslWorkflow = 1503
    }
}

namespace Lantedor.Mobile.Common.Languages
{
    /// <summary>Ids of the language resources named by attributes.</summary>
    public static class LanguageResourceId
    {
        public const int ASP_CLIENT_ERROR = 1600;
        public const int ASP_CLIENT_DEVICE_INFO_INVALID = 1601;
        public const int ASP_CLIENT_ID_REQUIRED = 1602;
        public const int DSDL_WEB_ADMIN = 1610;
        public const int DSDL_MOBILE_ADMIN = 1611;
        public const int DSDL_WEB_CLIENT = 1612;
        public const int ENTITY_AREA = 1620;
        public const int ENTITY_CAMERA = 1621;
        public const int ENTITY_DOOR = 1622;
        public const int ENTITY_ALARM = 1623;
        public const int ENTITY_DOORGROUP = 1624;
        public const int ENTITY_ROOT = 1625;
        public const int ENTITY_UNKNOWN = 1626;
    }


}

namespace Lantedor.Mobile.Common
{
    using Lantedor.Mobile.Common.Languages;

    /// <summary>The language resource that names an enumeration value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumerationAttribute : Attribute
    {
        public int ResourceId { get; set; }
    }

    public static class EnumerationAttributeExtensions
    {
        /// <summary>The <see cref="EnumerationAttribute"/> of the value (one naming no resource when it has none).</summary>
        public static EnumerationAttribute GetEnumerationAttribute(this Enum value)
        {
            // A value with no declared name, such as an undeclared number, makes ToString give
            // digits, so GetField returns null.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (EnumerationAttribute)Attribute.GetCustomAttribute(field, typeof(EnumerationAttribute));
            // A new attribute is made on each call for values that have none.
            return attribute ?? new EnumerationAttribute { ResourceId = LanguageResourceId.ENTITY_UNKNOWN };
        }
    }
}
