/*
 * Turns the device compass into a heading event that runs the sensor only while someone listens.
 * The add accessor starts monitoring when the first distinct handler joins, and the remove
 * accessor stops it once the last one leaves. The constructor forwards every sensor reading's
 * magnetic-north heading to the private handler list. A device without a compass reports through
 * NotSupportedExceptionHandler and a trace instead of throwing to the subscriber.
 */
namespace Lantedor.Mobile.Core.Geolocation;

using System;
using System.Linq;
using Microsoft.Maui.Devices.Sensors;

class CompassService : ICompassService
{
    public event EventHandler<double> HeadingChanged
    {
        add
        {
            try
            {
                // Adding the same handler twice is ignored, so each handler receives each heading
                // once.
                if(_headingChangedDelegate?.GetInvocationList().Contains(value) != true)
                {
                    _headingChangedDelegate += value;
                }
                if(_headingChangedDelegate?.GetInvocationList().Count() == 1)
                {
                    if(!Microsoft.Maui.Devices.Sensors.Compass.IsMonitoring)
                    {
                        // The second argument asks the sensor for low-pass filtered readings.
                        Microsoft.Maui.Devices.Sensors.Compass.Start(SensorSpeed.UI, true);
                    }
                }
            }

            catch(NotSupportedException e)
            {
                NotSupportedExceptionHandler?.Invoke(this, e);
                Microsoft.Maui.Controls.Application.Current.Trace("Compass feature not supported on this device", e, this, nameof(HeadingChanged));
            }
        }
        remove
        {
            if(_headingChangedDelegate?.GetInvocationList().Contains(value) == true)
            {
                _headingChangedDelegate -= value;
            }

            // Null here means the last handler has been removed.
            if(_headingChangedDelegate == null)
            {
                if(Microsoft.Maui.Devices.Sensors.Compass.IsMonitoring)
                {
                    Microsoft.Maui.Devices.Sensors.Compass.Stop();
                }
            }
        }
    }

    public event EventHandler<NotSupportedException> NotSupportedExceptionHandler;

    private event EventHandler<double> _headingChangedDelegate;

    public CompassService()
    {
        Microsoft.Maui.Devices.Sensors.Compass.ReadingChanged += OnReadingChanged;
    }

    private void OnReadingChanged(object? sender, CompassChangedEventArgs e)
    {
        _headingChangedDelegate?.Invoke(this, e.Reading.HeadingMagneticNorth);
    }
}
