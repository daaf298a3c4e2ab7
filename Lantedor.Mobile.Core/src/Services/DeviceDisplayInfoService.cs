/*
 * Tracks the device's main display info and passes each change to two consumers: the
 * DeviceDisplayInfoChangedEvent aggregator and a plain .NET event. The constructor subscribes to
 * DeviceDisplay.MainDisplayInfoChanged and captures the starting value. Each change updates
 * CurrentDisplayInfo, then publishes, then raises the event. Dispose detaches from DeviceDisplay.
 */
using Lantedor.Mobile.Core.Events;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace Lantedor.Mobile.Core.Services
{
    public sealed class DeviceDisplayInfoService : IDeviceDisplayInfoService
    {
        private readonly ILogger _logger;
        private readonly DeviceDisplayInfoChangedEvent _deviceDisplayInfoChangedEvent;
        private readonly IThreadService _threadService;

        public DisplayInfo CurrentDisplayInfo { get; private set; }

        public event EventHandler<DisplayInfo>? DisplayInfoChanged
        {
            add
            {
                _displayInfoChanged += value;
                // A new subscriber is called at once, on the main thread, with the current value,
                // so it needs no separate first read. Later changes reach it on whichever thread
                // raises MainDisplayInfoChanged.
                _threadService.InvokeOnMainThread(() => value.Invoke(this, CurrentDisplayInfo));
            }
            remove
            {
                _displayInfoChanged -= value;
            }
        }

        private event EventHandler<DisplayInfo>? _displayInfoChanged;

        public DeviceDisplayInfoService(ILogger<DeviceDisplayInfoService> logger, IThreadService threadService, DeviceDisplayInfoChangedEvent deviceDisplayInfoChangedEvent)
        {
            _logger = logger;
            _deviceDisplayInfoChangedEvent = deviceDisplayInfoChangedEvent;
            _threadService = threadService;
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
            CurrentDisplayInfo = GetDisplayInfo();
        }

        public DisplayInfo GetDisplayInfo() => DeviceDisplay.MainDisplayInfo;

        private void OnMainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
        {
            // This is set before notifying, so handlers that read CurrentDisplayInfo see the new
            // value. An exception from any handler is caught and logged here rather than escaping
            // into the platform event.
            CurrentDisplayInfo = e.DisplayInfo;

            try
            {
                // We can't await in an event.
                _deviceDisplayInfoChangedEvent.Publish(e.DisplayInfo);

                _displayInfoChanged?.Invoke(this, e.DisplayInfo); // This is a legacy event that should not be used anymore. IDeviceDisplayInfoService.DisplayInfoChanged
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An exception occured when device display info changed");
            }
        }

        public void Dispose()
        {
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
        }
    }
}
