/*
 * Constant media-type strings. Because they are const, their values are compiled into callers, so
 * changing one requires rebuilding the assemblies that use it.
 */
namespace Lantedor.Mobile.Core.Http
{
    public static class HttpContentTypes
    {
        public const string AllMediaTypes = "*/*";

        public const string Plain = "text/plain";

        public const string Html = "text/html";

        public const string Xml = "application/xml";

        public const string Json = "application/json";

        public const string MultipartMixedReplace = "multipart/x-mixed-replace";
    }
}
