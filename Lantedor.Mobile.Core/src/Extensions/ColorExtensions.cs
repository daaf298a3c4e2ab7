using Microsoft.Maui.Graphics.Converters;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for the maui <see cref="Colors"/> structure.
/// </summary>
public static class ColorExtensions
{
    /// <summary>
    /// Attempts to convert an HTML color  (in <seealso href="https://html.spec.whatwg.org/multipage/canvas.html#serialisation-of-a-color">serialization format</seealso>) to its <see cref="Color"/> counterpart.
    /// </summary>
    /// <param name="hexColor">The HTML representation of a color (example: #62C549FF).</param>
    /// <returns>
    /// The parsed value if possible, otherwise null.
    /// </returns>
    public static Color ToColor(this string hexColor)
    {
        // Null and empty input return null without creating a converter.
        Color result = null;

        if (!string.IsNullOrEmpty(hexColor))
        {
            try
            {
                // A new converter is created on every call.
                var typeConverter = new ColorTypeConverter();

                // Any parse failure ends as null rather than an exception, so callers must
                // null-check the result.
                if (typeConverter.ConvertFromInvariantString(hexColor) is Color color)
                {
                    result = color;
                }
            }
            catch (Exception)
            {
                result = null;
            }
        }

        return result;
    }
}
