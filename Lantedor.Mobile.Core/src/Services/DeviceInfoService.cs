/*
 * Exposes device details by reading the MAUI DeviceInfo API on every property access, with the
 * locale taken from an injected INativeLocaleProvider. Three ConvertFrom overloads translate
 * platform, idiom and device type into the app's own DeviceOS, DeviceFormFactor and
 * DeviceEnvironment enums. Each overload falls back to Unknown for any value it does not list.
 */
using Microsoft.Maui.Devices;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class DeviceInfoService : IDeviceInfoService
    {
        private readonly INativeLocaleProvider _nativeLocaleProvider;

        public string Locale => _nativeLocaleProvider.Locale;
        public string Model => DeviceInfo.Model;

        public string Manufacturer => DeviceInfo.Manufacturer;

        public string Name => DeviceInfo.Name;

        public string OSVersionString => DeviceInfo.VersionString;

        public Version OSVersion => DeviceInfo.Version;

        public DeviceOS DeviceOS => ConvertFrom(DeviceInfo.Platform);

        /// <summary>
        /// This keeps the raw platform name, so a platform that DeviceOS reports as Unknown can
        /// still be told apart here.
        /// </summary>
        public string AppBuildPlatform => DeviceInfo.Platform.ToString();

        public DeviceFormFactor FormFactor => ConvertFrom(DeviceInfo.Idiom);

        public DeviceEnvironment DeviceEnvironment => ConvertFrom(DeviceInfo.DeviceType);

        public DeviceInfoService(INativeLocaleProvider nativeLocaleProvider)
        {
            _nativeLocaleProvider = nativeLocaleProvider;
        }

        /// <summary>
        /// DevicePlatform values are compared with == in an if chain. Any platform other than iOS,
        /// macOS or Android, for example MacCatalyst or WinUI, yields DeviceOS.Unknown.
        /// </summary>
        private static DeviceOS ConvertFrom(DevicePlatform devicePlatform)
        {
            if (devicePlatform == DevicePlatform.iOS)
            {
                return DeviceOS.iOS;
            }
            else if (devicePlatform == DevicePlatform.macOS)
            {
                return DeviceOS.macOS;
            }
            else if (devicePlatform == DevicePlatform.Android)
            {
                return DeviceOS.Android;
            }


            return DeviceOS.Unknown;
        }

        /// <summary>
        /// Idioms beyond these three, such as Watch or TV, map to DeviceFormFactor.Unknown.
        /// </summary>
        private static DeviceFormFactor ConvertFrom(DeviceIdiom deviceIdiom)
        {
            if (deviceIdiom == DeviceIdiom.Phone)
            {
                return DeviceFormFactor.Phone;
            }
            else if (deviceIdiom == DeviceIdiom.Tablet)
            {
                return DeviceFormFactor.Tablet;
            }
            else if (deviceIdiom == DeviceIdiom.Desktop)
            {
                return DeviceFormFactor.Desktop;
            }

            return DeviceFormFactor.Unknown;
        }

        private static DeviceEnvironment ConvertFrom(DeviceType deviceType)
        {
            return deviceType switch
            {
                DeviceType.Physical => DeviceEnvironment.Physical,
                DeviceType.Virtual => DeviceEnvironment.Virtual,
                _ => DeviceEnvironment.Unknown
            };
        }
    }
}
