/*
 * Read-only device facts: environment, OS, form factor, locale, model, manufacturer, name and
 * build platform. The OS version is given both as a string and as a System.Version.
 */
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface IDeviceInfoService
    {
        DeviceEnvironment DeviceEnvironment { get; }
        DeviceOS DeviceOS { get; }

        string AppBuildPlatform { get; }
        DeviceFormFactor FormFactor { get; }
        string Locale { get; }
        string Model { get; }
        string Manufacturer { get; }
        string Name { get; }
        string OSVersionString { get; }
        Version OSVersion { get; }
    }
}
