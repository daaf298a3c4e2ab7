namespace Lantedor.Mobile.Core;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Container;
using Converter;
using Events;
using Lantedor.Resources;
using Services;
using Services.Analytics;
using Services.Environments;
using Mvvm;

/// <summary>
/// Application class of the Mobile application.
/// </summary>
public abstract class ApplicationBase : Application
{
    /// <summary>
    /// Wait before the second attempt to show the sanity failure alert, in milliseconds (250).
    /// </summary>
    private const int TimeBufferToLetPageDialogServiceGetInitializedInMs = 250;

    /// <summary>
    /// Initialize the app main modules.
    /// </summary>
    protected abstract void InitializeModules();

    /// <summary>
    /// Provider for resolution of services in multiple ways.
    /// </summary>
    protected IContainerRegistry ContainerRegistry { get; private set; }

    /// <summary>
    /// Get the container provider
    /// </summary>
    protected IContainerProvider ContainerProvider { get; private set; }

    /// <summary>
    /// Default constructor.
    /// </summary>
    protected ApplicationBase()
    {
        // Runs in the constructor, so both container properties are set before InitializeModules
        // and OnInitialized use them.
        InternalInitializer();
    }

    /// <summary>
    /// Called from the constructor without being awaited, so everything after the first await runs
    /// after construction has returned.
    /// </summary>
    protected virtual async void OnInitialized()
    {
        ActivateViewModelAutowiring(); // Need to be instantiated to activate auto wiring.

        StartListeningForKillAppRequests();

        await VerifyAppAndDeviceSanityAsync();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = base.CreateWindow(activationState);

        // These two events are not per instance, they are the same in all windows, so we use them only for our "main" window.

        window.Stopped += (_, _) =>
        {
            // Resolved on each event rather than captured once when the window is created.
            ContainerProvider.Resolve<AppLifeCycleEvent>()
                             .Publish(AppLifeCycleStep.OnSleep);
        };

        window.Resumed += (_, _) =>
        {
            ContainerProvider.Resolve<AppLifeCycleEvent>()
                             .Publish(AppLifeCycleStep.OnResume);
        };

        return window;
    }

    private void ActivateViewModelAutowiring()
    {
        var viewModelResolver = ContainerProvider.Resolve<ViewModelResolver>();
    }

    private void InternalInitializer()
    {
        // Both are assigned before InitializeModules, which can then rely on them.
        ContainerRegistry = InstanceResolver.Resolve<IContainerRegistry>();
        ContainerProvider = InstanceResolver.Resolve<IContainerProvider>();

        InitializeModules();

        OnInitialized();
    }

    private void StartListeningForKillAppRequests()
    {
        var stopAppRequestEvent = ContainerProvider.Resolve<KillAppRequestEvent>();
        stopAppRequestEvent.Subscribe(TerminateApp);
    }

    private void TerminateApp()
    {
        var nativeAppKillerService = ContainerProvider.Resolve<INativeAppKillerService>();
        nativeAppKillerService.TerminateApp();
    }

    private async Task VerifyAppAndDeviceSanityAsync()
    {
        var environmentService = ContainerProvider.Resolve<IEnvironmentService>();
        // The checks run only in Production. Other environments skip them entirely.
        bool appInProduction = environmentService.IsActive(CoreEnvironment.Production);

        if (appInProduction)
        {
            var appSanityService = ContainerProvider.Resolve<IAppSanityService>();

            AppSanityCheckResult sanityCheckResult = appSanityService.RunSecurityChecks();

            // Any result other than AllPassed is tracked, then shown as an alert if possible, and
            // the app is then terminated.
            if (sanityCheckResult != AppSanityCheckResult.AllPassed)
            {
                var analyticsService = ContainerProvider.Resolve<IAnalyticsService>();
                // The failed result name is sent under the FailedCheck key.
                analyticsService.TrackEvent("AppSanityCheckFailure",
                                            new Dictionary<string, string> { { "FailedCheck", sanityCheckResult.ToString() } });

                Func<Task> displayAppSanityCheckFailureMessageAsync = async () =>
                {
                    var converter = new AppSanityResultToErrorConverter();
                    var pageDialogService = ContainerProvider.Resolve<IPageDialogService>();
                    // A null conversion result shows an empty message instead of failing.
                    await pageDialogService.DisplayAlertAsync(
                        ResourcesProvider.GetString("STR_ERROR"),
                        converter.Convert(sanityCheckResult) ?? string.Empty,
                        ResourcesProvider.GetString("STR_OK"));
                };

                try
                {
                    await displayAppSanityCheckFailureMessageAsync();
                }
                catch
                {
                    // On Android, this SHOULD not occur but just in case. Let's wait a bit more and try again.
                    await Task.Delay(TimeBufferToLetPageDialogServiceGetInitializedInMs);
                    // The second attempt swallows its own failure, so termination below still
                    // happens.
                    try
                    {
                        await displayAppSanityCheckFailureMessageAsync();
                    }
                    catch
                    {
                        // There is nothing we can do. Do not allow the app to crash for this.
                    }
                }

                // This is reached whether or not an alert was shown, so a failed check always ends
                // the app.
                TerminateApp();
            }
        }
    }
}
