/*
 * Ends the app by finishing the current activity and removing its task, if an activity exists, and
 * then exiting the Java process with status zero.
 */
using Java.Lang;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc />
internal sealed class AndroidAppKillerService(IApplicationContextProvider applicationContextProvider) : INativeAppKillerService
{
    private readonly IApplicationContextProvider _applicationContextProvider = applicationContextProvider;

    /// <inheritdoc />
    public void TerminateApp()
    {
        _applicationContextProvider.Activity?.FinishAndRemoveTask();

        JavaSystem.Exit(0);
    }
}
