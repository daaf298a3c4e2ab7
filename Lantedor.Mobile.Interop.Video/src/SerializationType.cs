/*
 * Internal choice between binary and XML serialization; Binary is member zero, so it is the
 * default.
 */
namespace Lantedor.Mobile.Interop.Video
{
    internal enum SerializationType
    {
        Binary,
        Xml,
    }
}
