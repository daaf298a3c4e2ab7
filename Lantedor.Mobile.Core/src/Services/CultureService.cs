/*
 * Reads and sets the app-wide culture held by ResourcesProvider, mapping the Language enum to one
 * of the provider's predefined CultureInfo instances.
 */
using Lantedor.Resources;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class CultureService : ICultureService
    {
        public System.Globalization.CultureInfo CurrentCulture => ResourcesProvider.CurrentCulture;

        public void SetCulture(Language culture)
        {
            ResourcesProvider.CurrentCulture = culture.ToCultureInfo();
        }
    }

    internal static class LanguageExtensions
    {
        internal static System.Globalization.CultureInfo ToCultureInfo(this Language language)
        {
            // Only these five languages map to a culture. Any other Language value throws
            // ArgumentException, and because the mapping runs before the assignment, SetCulture
            // then leaves CurrentCulture unchanged.
            return language switch
            {
                Language.French => ResourcesProvider.FrenchCulture,
                Language.English => ResourcesProvider.EnglishCulture,
                Language.Italian => ResourcesProvider.ItalianCulture,
                Language.ChineseTraditional => ResourcesProvider.TraditionalChineseCulture,
                Language.German => ResourcesProvider.GermanCulture,
                _ => throw new ArgumentException($"{language} is not supported"),
            };
        }
    }
}
