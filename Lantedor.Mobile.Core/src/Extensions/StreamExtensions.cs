namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extension methods for stream.
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Converts a stream to a byte array.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns>The converted byte array.</returns>
    public static byte[] ToByteArray(this Stream stream)
    {
        if (stream is MemoryStream memStream)
        {
            // ToArray copies the whole contents regardless of Position. The reset leaves the
            // caller's stream rewound.
            memStream.Position = 0;
            return memStream.ToArray();
        }

        using var ms = new MemoryStream();
        // A non-seekable stream is copied from its current position, and its data is consumed.
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }

        stream.CopyTo(ms);
        return ms.ToArray();
    }
}
