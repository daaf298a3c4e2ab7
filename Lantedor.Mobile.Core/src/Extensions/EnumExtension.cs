using Lantedor.Mobile.Core.Attributes;
using Lantedor.Resources;

namespace Lantedor.Mobile.Core.Extensions;
/// <summary>
/// Extensions for <see cref="Enum"/> class.
/// </summary>
public static class EnumExtension
{
    /// <summary>
    /// Returns the text of the specified <see cref="Enum"/> value.
    /// </summary>
    /// <param name="value">The enum value.</param>
    /// <returns>The resource text representing the specified <see cref="Enum"/> value. If <see cref="Enum"/> doesn't decorate with <see cref="TextAttribute"/>, simple ToString will returned.</returns>
    public static string ToText(this Enum value)
    {
        // GetField returns null for values without a named member, such as combined flags or
        // undefined numbers, and those fall back to ToString.
        var attributes = (TextAttribute[]?)value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(TextAttribute), false) ?? Array.Empty<TextAttribute>();

        // When Localize is set, Text is treated as a resource key; otherwise it is shown verbatim.
        return attributes.Length > 0 ? attributes[0].Localize ? ResourcesProvider.GetString(attributes[0].Text) : attributes[0].Text : value.ToString();
    }
}
