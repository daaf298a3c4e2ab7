#region

using System;

#endregion

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Device registration platform converter
    /// </summary>
    public static class DeviceRegistrationPlatformConverter
    {
        /// <summary>
        /// Convert device registration platform enum into string.
        /// </summary>
        /// <param name="deviceRegistrationPlatformEnum">Device registration platform enum <see cref="DeviceRegistrationPlatformEnum"/> </param>
        /// <returns>Device registration platform enum.</returns>
        public static string ConvertPlatformEnumToString(DeviceRegistrationPlatformEnum deviceRegistrationPlatformEnum)
        {
            // Maps to the push service names the server uses; unknown values give an empty string
            // rather than throwing.
            switch (deviceRegistrationPlatformEnum)
            {
                case DeviceRegistrationPlatformEnum.iOS:
                    return "Apns";
                case DeviceRegistrationPlatformEnum.Android:
                    return "Gcm";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Convert a <see cref="string"/> to a <see cref="DeviceRegistrationPlatformEnum"/>.
        /// </summary>
        /// <param name="devicePlatform">Device Platform</param>
        /// <returns>Device Registration Platform enum</returns>
        public static DeviceRegistrationPlatformEnum ConvertPlatformStringToEnum(string devicePlatform)
        {
            // Matching is case-insensitive, so "Apns", "apns" and "APNS" all map to iOS; a null
            // string throws a NullReferenceException here.
            switch (devicePlatform.ToUpperInvariant())
            {
                case "APNS":
                    return DeviceRegistrationPlatformEnum.iOS;
                case "GCM":
                    return DeviceRegistrationPlatformEnum.Android;
                default:
                    // Callers that store registrations rely on this throwing to reject an unknown
                    // platform.
                    throw new Exception($"{nameof(ConvertPlatformStringToEnum)} Error: Unexpected platform value {devicePlatform}");
            }
        }
    }
}
