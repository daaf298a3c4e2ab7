/*
 * Describes a call by ID, contact name, extension, speakerphone flag and mode, with a placeholder
 * factory.
 */
namespace Lantedor.Mobile.Core.WebRtc;

public record WebRtcCallDetails(Guid CallId, string ContactName, int Extension, bool IsSpeakerphoneOn, CallMode CallMode = CallMode.AudioVideo)
{
    public bool IsExtensionValid()
    {
        return Extension >= 0;
    }

    public static WebRtcCallDetails CreateEmpty()
    {
        // Extension 0 passes IsExtensionValid, so the placeholder is labelled with "Unknown" and
        // 0.
        return new WebRtcCallDetails(Guid.Empty, "Unknown", 0, true);
    }
}
