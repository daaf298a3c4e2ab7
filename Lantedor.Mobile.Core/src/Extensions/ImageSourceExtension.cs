using Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Extensions;
/// <summary>
/// Extensions for <see cref="ImageSource"/> class.
/// </summary>
public static class ImageSourceExtension
{
    /// <summary>
    /// Attempts to convert the specified string, that contains base64 encoded data to it's <see cref="ImageSource"/>.
    /// </summary>
    /// <param name="value">The string containing the base64 encoded data.</param>
    /// <returns>The <see cref="ImageSource"/>.</returns>
    public static ImageSource? ToImageSource(this string value)
    {
        ImageSource? result = null;

        if (!string.IsNullOrWhiteSpace(value))
        {
            // Convert.FromBase64String throws FormatException for malformed input, so callers must
            // pass valid base64.
            var byteArray = Convert.FromBase64String(value);
            if (byteArray is not null && byteArray.Length > 0)
            {
                result = ToImageSource(byteArray);
            }
        }

        return result;
    }

    /// <summary>
    /// Attempts to convert the specified byte[] to it's <see cref="ImageSource"/>.
    /// </summary>
    /// <param name="value">The byte[].</param>
    /// <returns>The <see cref="ImageSource"/>.</returns>
    public static ImageSource? ToImageSource(this byte[] value)
    {
        // A null or empty array gives null.
        return value is { Length: > 0 } ? TryCreateImage(value) : null;

        ImageSource? TryCreateImage(byte[] img)
        {
            try
            {
                // The factory wraps the same array in a new stream on each load, so the array must
                // not be changed after this call.
                return ImageSource.FromStream(() => new MemoryStream(img));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
