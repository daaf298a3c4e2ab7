/*
 * Classifies a collection of MAUI connection profiles as cellular-only, Wi-Fi, or having internet,
 * by checking which profiles it contains.
 */
using System.Linq;
using Microsoft.Maui.Networking;

internal static class ConnectionProfileExtensions
{
    /// <summary>
    /// Returns true only when cellular is present and Wi-Fi is absent, so a device with both
    /// reports false here.
    /// </summary>
    internal static bool IsUsingCellular(this System.Collections.Generic.IEnumerable<ConnectionProfile> connectionProfiles)
    {
        return connectionProfiles.Contains(ConnectionProfile.Cellular) && !connectionProfiles.Contains(ConnectionProfile.WiFi);
    }

    internal static bool IsUsingWiFi(this System.Collections.Generic.IEnumerable<ConnectionProfile> connectionProfiles)
    {
        return connectionProfiles.Contains(ConnectionProfile.WiFi);
    }

    /// <summary>
    /// Ethernet or Bluetooth alone give false, because only Cellular and WiFi are checked.
    /// </summary>
    internal static bool IsConnectedToInternet(this System.Collections.Generic.IEnumerable<ConnectionProfile> connectionProfiles)
    {
        return connectionProfiles.Contains(ConnectionProfile.Cellular) || connectionProfiles.Contains(ConnectionProfile.WiFi);
    }
}
