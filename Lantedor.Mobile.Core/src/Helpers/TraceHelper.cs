/*
 * Gathers diagnostic key/value pairs as string dictionaries. These cover device and app details
 * from resolved services, optional connection and battery state, main display metrics, and counts
 * that summarize the application's recent diagnostic entries. The device and display readers
 * return null instead of a partial dictionary when a platform read throws. The tracer summary
 * returns an empty dictionary when there is nothing to count.
 */
namespace Lantedor.Mobile.Core.Helpers;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Services;
using Microsoft.Maui.Networking;

public static class TraceHelper
{
    /// <summary>
    /// True only when a cellular profile is present and no WiFi profile is, so a device on both
    /// counts as WiFi.
    /// </summary>
    public static bool IsCellular => Connectivity.ConnectionProfiles.Contains(ConnectionProfile.Cellular) && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);

    public static bool IsWifi => Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);

    public static Dictionary<string, string>? GetCommonDeviceInfo(bool includeConnectionType = false, bool includeBatteryInfo = false)
    {
        try
        {
            IDeviceInfoService deviceInfo = InstanceResolver.Resolve<IDeviceInfoService>();
            IAppInfoService appInfo = InstanceResolver.Resolve<IAppInfoService>();
            var properties = new Dictionary<string, string>
            {
                { "Phone", deviceInfo.Model },
                { "Manufacturer", deviceInfo.Manufacturer },
                { "OSVersion", deviceInfo.OSVersionString },
                { "AppVersion", appInfo.AppVersionString },
                { "DeviceName", deviceInfo.Name },
                { "OSVersionNumber", deviceInfo.OSVersion.ToString() },
                { "FormFactor", deviceInfo.FormFactor.ToString() }
            };

            if(includeConnectionType)
            {
                // WiFi wins over cellular, and any other state, including profiles that are
                // neither, is labelled "Not Connected".
                properties.Add("Connection", IsWifi ? "Wifi" : IsCellular ? "Cellular" : "Not Connected");
            }

            if(includeBatteryInfo)
            {
                // ChargeLevel is a fraction, so 0.5 becomes "50% " with a trailing space;
                // invariant culture keeps the decimal point independent of the device language.
                properties.Add("Battery", (Battery.ChargeLevel * 100).ToString("G", CultureInfo.InvariantCulture) + "% ");
                properties.Add("Energy Saver", Enum.GetName(typeof(EnergySaverStatus), Battery.EnergySaverStatus));
            }

            return properties;
        }

        catch
        {
            //Some platforms could throw when trying to read the values
            return null;
        }
    }

    public static Dictionary<string, string>? GetDeviceDisplayInfo()
    {
        try
        {
            DisplayInfo info = DeviceDisplay.MainDisplayInfo;
            // Width, Height and density are formatted with the current culture, unlike the battery
            // value.
            return new Dictionary<string, string>
            {
                { "Orientation", info.Orientation.ToString() },
                { "Rotation", info.Rotation.ToString() },
                { "Width", info.Width.ToString() },
                { "Height", info.Height.ToString() },
                { "ScreenDensity", info.Density.ToString() }
            };
        }

        catch
        {
            //Some platforms could throw when trying to read the values
            return null;
        }
    }

    public static Dictionary<string, string> GetAllTracerInfo()
    {
        var properties = new Dictionary<string, string>();
        var severityCounts = new Dictionary<string, int>();
        var tracerIDCounts = new Dictionary<string, int>();
        var app = Microsoft.Maui.Controls.Application.Current as IDiagnosticHost;
        // Without a host that implements IDiagnosticHost, or with no entries, the result is an
        // empty dictionary.
        if(app != null && app.DiagnosticTracer.LastDiagnostics.Any())
        {
            // Start and End are the timestamps of the first and last entries in the collection's
            // order, shown as local long time strings.
            DateTime start = app.DiagnosticTracer.LastDiagnostics.First().Timestamp;
            DateTime end = app.DiagnosticTracer.LastDiagnostics.Last().Timestamp;
            properties.Add("Start", start.ToLocalTime().ToLongTimeString());
            properties.Add("End", end.ToLocalTime().ToLongTimeString());
            foreach(var v in app.DiagnosticTracer.LastDiagnostics)
            {
                // Counts entries per severity and per tracer ID in a single pass.
                if(!severityCounts.ContainsKey(v.LogSeverity))
                {
                    severityCounts[v.LogSeverity] = 0;
                }

                severityCounts[v.LogSeverity]++;

                if(!tracerIDCounts.ContainsKey(v.TracerID))
                {
                    tracerIDCounts[v.TracerID] = 0;
                }

                tracerIDCounts[v.TracerID]++;
            }

            // Total equals the number of entries, since every entry adds one to exactly one
            // severity count. With severities Error, Info and Info this yields Total 3, "Severity
            // Error" 1 and "Severity Info" 2.
            properties.Add("Total", severityCounts.Select(pair => pair.Value).Sum().ToString());

            foreach(KeyValuePair<string, int> v in severityCounts)
            {
                properties.Add("Severity " + v.Key, v.Value.ToString());
            }

            foreach(KeyValuePair<string, int> v in tracerIDCounts)
            {
                properties.Add("Tracer " + v.Key, v.Value.ToString());
            }

        }
        return properties;
    }
}
