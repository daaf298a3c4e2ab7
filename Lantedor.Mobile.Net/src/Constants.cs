/*
 * Holds shared string constants: an unsupported-request message and the HTML content type value.
 */
namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// Shared constants.
    /// </summary>
    public static class Constants
    {
        public const string InvalidContentType = "Requested HTTP not supported";
        public const string HtmlContentType = "text/html";
    }
}
