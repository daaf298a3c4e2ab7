/*
 * Wraps one platform permission in the MAUI permission API and adds an optional rationale dialog.
 * It publishes a PermissionGrantedEvent after each check or request, and shows an alert when the
 * permission is missing from the app's configuration. WithRationale returns the same instance, so
 * it is chained before RequestAsync. RequestAsync checks the status first and prompts the OS only
 * when the permission is not granted. ObtainPermissionOrThrowAsync turns any result other than
 * granted into an exception.
 */
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Services;
using Lantedor.Resources;
using Microsoft.Maui.Controls;
using MServices = Microsoft.Maui.ApplicationModel.Permissions;
using MPermissionStatus = Microsoft.Maui.ApplicationModel.PermissionStatus;

namespace Lantedor.Mobile.Core.Permissions;

internal sealed class MobileCorePermission : IPermission
{
    /// <summary>
    /// The permission rationale message
    /// </summary>
    private string _rationale;

    /// <summary>
    /// The rationale timing
    /// </summary>
    private RationaleTiming _rationaleTiming = RationaleTiming.Never;

    /// <summary>
    /// The Page dialog service
    /// </summary>
    private readonly IPageDialogService _pageDialogService;

    /// <summary>
    /// The thread service
    /// </summary>
    private readonly IThreadService _threadService;

    /// <summary>
    /// The device info service
    /// </summary>
    private readonly IDeviceInfoService _deviceInfoService;

    /// <summary>
    /// The permission granted event
    /// </summary>
    private readonly PermissionGrantedEvent _permissionGrantedEvent;

    /// <summary>
    /// MAUI's base permission class
    /// </summary>
    private readonly MServices.BasePermission _mauiPermission;

    /// <summary>
    /// Framework's permission object, describing what permission will be requested (i.e. CAMERA)
    /// </summary>
    private readonly Permission _permissionType;

    internal MobileCorePermission(Permission permission, PermissionGrantedEvent permissionGrantedEvent, IPageDialogService pageDialogService, IThreadService threadService, IDeviceInfoService deviceInfoService)
    {
        _permissionType = permission;
        _mauiPermission = permission.ToMauiPermissionClass();
        _pageDialogService = pageDialogService;
        _permissionGrantedEvent = permissionGrantedEvent;
        _threadService = threadService;
        _deviceInfoService = deviceInfoService;
    }

    public IPermission WithRationale(string rationale, RationaleTiming rationaleTiming = RationaleTiming.AfterOSPromptIfPermissionDenied)
    {
        _rationale = rationale;
        // A null or empty rationale forces the timing to Never, so no dialog can appear. For
        // example, WithRationale("", BeforeOSPrompt) leaves the timing at Never.
        _rationaleTiming = string.IsNullOrEmpty(_rationale) ? RationaleTiming.Never : rationaleTiming;
        return this;
    }

    public async Task<PermissionStatus> CheckStatusAsync()
    {
        var checkResult = await _mauiPermission.CheckStatusAsync();
        var permissionStatus = checkResult.ToFrameworkPermissionStatus();

        // Each status check publishes its outcome, even when no prompt follows. Any status other
        // than Granted is reported as not granted.
        _permissionGrantedEvent.Publish(new PermissionRequest(_permissionType, isGranted: permissionStatus == PermissionStatus.Granted), false);

        return permissionStatus;
    }

    public async Task<PermissionStatus> RequestAsync()
    {
        // Both statuses start as Unknown, so a check or request that throws still leaves a status
        // to convert below.
        MPermissionStatus requestResult = MPermissionStatus.Unknown, checkResult = MPermissionStatus.Unknown;
        PermissionStatus finalResult;

        // BeforeOSPrompt shows the rationale before the check, even if the permission turns out to
        // be granted already.
        if (_rationaleTiming is RationaleTiming.BeforeOSPrompt)
        {
            await DisplayPermissionRationale();
        }

        try
        {
            checkResult = await _mauiPermission.CheckStatusAsync();
            // The OS prompt is skipped when the check already reports Granted. That leaves
            // requestResult at Unknown, which is why the final result prefers a granted check.
            if (checkResult is not MPermissionStatus.Granted)
            {
                // The MAUI request is run on the main thread through the thread service.
                requestResult = await _threadService.InvokeOnMainThreadAsync(async () => await _mauiPermission.RequestAsync());
            }
        }
        catch (PermissionException)
        {
            // This exception occurs when the user has not declared the required permissions in his app. Since we cannot differentiate challenges, we catch this here.
            var questionText = string.Format(ResourcesProvider.GetString("STE_MESSAGE_INFO_PERMISSION_APP_CONFIGURATION", false), $"'{_deviceInfoService.AppBuildPlatform}'", _permissionType.ToText(), _permissionType.ToText());
            // The alert only informs the user. Execution continues, and whatever status was set
            // before the exception, possibly Unknown, is converted and returned.
            await _pageDialogService.DisplayAlertAsync(ResourcesProvider.GetString("STE_LABEL_PERMISSION", false), questionText, ResourcesProvider.GetString("STE_LABEL_OK", false));
        }
        catch (Exception e)
        {
            // Any other failure in the check or request is traced and swallowed, not propagated.
            Application.Current.Trace("Error in RequestAsync", e, null, nameof(RequestAsync));
        }

        // For example, a check of Denied followed by a request of Granted gives Granted. A granted
        // check skips the request, so the check's own status is used.
        finalResult = checkResult is MPermissionStatus.Granted ? checkResult.ToFrameworkPermissionStatus() : requestResult.ToFrameworkPermissionStatus();
        _permissionGrantedEvent.Publish(new PermissionRequest(_permissionType, finalResult == PermissionStatus.Granted), false);

        // With the default timing, the rationale follows any result that is not granted, including
        // Unknown after an exception.
        if (_rationaleTiming is RationaleTiming.AfterOSPromptIfPermissionDenied && (finalResult is not PermissionStatus.Granted))
        {
            await DisplayPermissionRationale();
        }

        return finalResult;
    }

    /// <summary>
    /// Asynchronously displays the permission rationale.
    /// </summary>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task DisplayPermissionRationale()
    {
        try
        {
            // For AfterOSPromptIfPermissionDenied, the dialog also needs ShouldShowRationale to be
            // true. The other timings show it regardless.
            var shouldShowPermissionRationale = _mauiPermission.ShouldShowRationale() || _rationaleTiming is not RationaleTiming.AfterOSPromptIfPermissionDenied;

            if (_rationaleTiming is not RationaleTiming.Never && shouldShowPermissionRationale)
            {
                var title = $"{_permissionType.ToText()} {ResourcesProvider.GetString("STE_LABEL_PERMISSION", false)}";
                var question = string.Format(ResourcesProvider.GetString("STE_MESSAGE_INFO_PERMISSION_REQUEST", false), _permissionType.ToText().ToUpper(), _rationale);

                await _pageDialogService.DisplayAlertAsync(title, question, ResourcesProvider.GetString("STR_OK", false));
            }
        }
        catch (Exception e)
        {
            // Errors here are traced and not rethrown, so a failing rationale dialog never stops
            // the request flow.
            Application.Current.Trace("Error in DisplayPermissionRationale", e, null, nameof(DisplayPermissionRationale));
        }
    }

    /// <summary>
    /// Any status other than Granted throws PermissionNotGrantedException, including Unknown after
    /// a failed request.
    /// </summary>
    public async Task ObtainPermissionOrThrowAsync()
    {
        var status = await RequestAsync();
        if (status is not PermissionStatus.Granted)
        {
            throw new PermissionNotGrantedException($"Permission for {_permissionType} not granted. Permission status was {status}.");
        }
    }
}
