/*
 * Adds boolean shortcuts on CallMode that test for AudioVideo and for AudioOnly; any other value
 * makes both return false.
 */
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Extensions;
public static class CallModeExtension
{
    public static bool IsAudioAndVideo(this CallMode callMode)
    {
        return callMode == CallMode.AudioVideo;
    }

    public static bool IsAudioOnly(this CallMode callMode)
    {
        return callMode == CallMode.AudioOnly;
    }
}
