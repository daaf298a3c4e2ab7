/*
 * Values are 1 to 5 shifted left four bits, so each occupies a byte's upper nibble.
 */
namespace Lantedor.Mobile.Interop.Video.FLV
{
    public enum FlvFrameType
    {
        Key = 16,
        Inter = 32,
        DiposableInter = 48,
        GeneratedKey = 64,
        VideoInfoCommand = 80
    }
}
