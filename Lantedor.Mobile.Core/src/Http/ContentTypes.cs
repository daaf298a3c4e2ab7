/*
 * Holds MIME type strings used for HTTP content.
 */
namespace Lantedor.Mobile.Core.Http
{
    public static class ContentTypes
    {
        public static string ImageJpeg = "image/jpeg";
        public static string TextPlain = "text/plain";
    }
}
