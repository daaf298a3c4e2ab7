/*
 * Shared FLV constants; AmfEndOfObject has the same value, 9, as AmfDataType.ObjectEnd.
 */
namespace Lantedor.Mobile.Interop.Video.FLV
{
    static class Constants
    {
        public const int FlvVideoFrameTypeOffset = 4;
        public const byte AmfEndOfObject = 9;
    }
}
