namespace Lantedor.Mobile.Core.Geolocation;

public interface ICompassService
{
    /// <summary>
    /// Subscribers receive the new heading as the event argument.
    /// </summary>
    event EventHandler<double> HeadingChanged;

    event EventHandler<NotSupportedException> NotSupportedExceptionHandler;
}
