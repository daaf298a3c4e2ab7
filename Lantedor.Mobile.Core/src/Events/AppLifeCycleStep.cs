namespace Lantedor.Mobile.Core.Events;

public enum AppLifeCycleStep
{
    /// <summary>
    /// OnSleep is the zero value and so the default of an unset step.
    /// </summary>
    OnSleep,
    OnResume,
}
