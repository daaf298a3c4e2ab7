/*
 * FLV tag type codes kept as byte constants, so they compare with raw bytes without casts.
 */
namespace Lantedor.Mobile.Interop.Video.FLV
{
    static class FlvTagType
    {
        public const byte Audio = 8;
        public const byte Meta = 18;
        public const byte Video = 9;
    }
}
