/*
 * Builds a localized caller label, choosing one of three resource formats by whether the contact
 * name is blank and whether the extension is valid.
 */
using Lantedor.Resources;

namespace Lantedor.Mobile.Core.WebRtc;

public static class WebRtcCallDetailsExtensions
{
    public static string GetDisplayName(this WebRtcCallDetails callDetail)
    {
        var contactName = callDetail.ContactName;
        var extension = callDetail.Extension;

        // A blank name with extension -1 gives STR_UNKNOWN. A name "Reception" with extension 12
        // falls through to the last format, which receives both values.
        if (string.IsNullOrWhiteSpace(contactName) && !callDetail.IsExtensionValid())
        {
            return ResourcesProvider.GetString("STR_UNKNOWN");
        }

        if (string.IsNullOrWhiteSpace(contactName))
        {
            return string.Format(ResourcesProvider.GetString("STE_LABEL_FROM"), extension);
        }

        if (!callDetail.IsExtensionValid())
        {
            return string.Format(ResourcesProvider.GetString("STE_LABEL_FROM"), contactName);

        }
        return string.Format(ResourcesProvider.GetString("STE_LABEL_FROM_CONTACT_EXTENSION"), contactName, extension);
    }
}
