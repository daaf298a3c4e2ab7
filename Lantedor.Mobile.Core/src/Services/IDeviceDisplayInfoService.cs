/*
 * Provides MAUI DisplayInfo as a property and through a method, and raises an event carrying the
 * new DisplayInfo.
 */
using Microsoft.Maui.Devices;
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface IDeviceDisplayInfoService
    {
        DisplayInfo CurrentDisplayInfo { get; }

        event EventHandler<DisplayInfo> DisplayInfoChanged;

        DisplayInfo GetDisplayInfo();
    }
}
