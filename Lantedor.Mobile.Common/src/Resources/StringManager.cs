using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Lantedor.Mobile.Resources
{
    /// <summary>
    /// The server's language resources: texts by id, read from the embedded LanguageResources.xml
    /// (<c>&lt;strings culture="en"&gt;&lt;string id="25"&gt;…&lt;/string&gt;</c>); a text missing in a culture falls back to English.
    /// </summary>
    public static class StringManager
    {
        private const string DefaultCulture = "en";
        /// <summary>
        /// Resources load once, at the first use of the class. If the XML is malformed or an id is
        /// not a number, the type initializer fails and every later call throws
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<int, string>> s_strings = Load();

        private static Dictionary<string, Dictionary<int, string>> Load()
        {
            // Culture names match regardless of case, so "EN" and "en" share one table.
            var result = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);
            Assembly assembly = typeof(StringManager).Assembly;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                // Every embedded resource whose name ends in LanguageResources.xml is merged.
                if (!name.EndsWith("LanguageResources.xml", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                using (Stream stream = assembly.GetManifestResourceStream(name))
                {
                    foreach (XElement table in XElement.Load(stream).Elements("strings"))
                    {
                        // A table without a culture attribute counts as English.
                        string culture = (string)table.Attribute("culture") ?? DefaultCulture;
                        Dictionary<int, string> strings;
                        if (!result.TryGetValue(culture, out strings))
                        {
                            strings = new Dictionary<int, string>();
                            result.Add(culture, strings);
                        }
                        foreach (XElement text in table.Elements("string"))
                        {
                            // If an id appears twice, the last one read wins. A missing id
                            // attribute makes the int cast throw.
                            strings[(int)text.Attribute("id")] = text.Value;
                        }
                    }
                }
            }
            return result;
        }

        public static string GetString(CultureInfo culture, int id, params object[] parameters)
        {
            string text = Find(culture, id);
            if (text == null)
            {
                // A missing text comes back as "#25" for id 25, so the gap shows in the UI instead
                // of failing.
                return string.Format(CultureInfo.InvariantCulture, "#{0}", id);
            }
            // Without parameters the text is returned unformatted, so literal braces in it
            // survive.
            if (parameters == null || parameters.Length == 0)
            {
                return text;
            }
            try
            {
                // A null culture formats with the invariant culture.
                return string.Format(culture ?? CultureInfo.InvariantCulture, text, parameters);
            }
            catch (FormatException)
            {
                // If the placeholders don't fit the parameters, the raw text is returned instead
                // of throwing.
                return text;
            }
        }

        private static string Find(CultureInfo culture, int id)
        {
            string text;
            Dictionary<int, string> strings;
            // Walks from specific to neutral cultures, e.g. fr-CA then fr, and stops at the
            // invariant culture, whose Name is empty. A null culture goes straight to English.
            for (CultureInfo current = culture; current != null && !string.IsNullOrEmpty(current.Name); current = current.Parent)
            {
                if (s_strings.TryGetValue(current.Name, out strings) && strings.TryGetValue(id, out text))
                {
                    return text;
                }
                // Stops the loop if a culture's Parent returns itself.
                if (current.Parent == current)
                {
                    break;
                }
            }
            return s_strings.TryGetValue(DefaultCulture, out strings) && strings.TryGetValue(id, out text) ? text : null;
        }

        /// <summary>The abbreviation of the time zone at <paramref name="time"/>, e.g. "UTC-05:00" (standard or daylight).</summary>
        public static string GetTimeZoneAbbreviation(CultureInfo culture, TimeZoneInfo timeZone, DateTime time)
        {
            // The offset at the given time, so daylight saving time is included.
            TimeSpan offset = timeZone.GetUtcOffset(time);
            if (offset == TimeSpan.Zero)
            {
                return "UTC";
            }
            // Duration drops the sign for the hh:mm format, and the sign is added separately. An
            // offset of -5h gives "UTC-05:00" and +5:30 gives "UTC+05:30".
            return string.Format(CultureInfo.InvariantCulture, "UTC{0}{1:hh\\:mm}", offset < TimeSpan.Zero ? "-" : "+", offset.Duration());
        }
    }
}
