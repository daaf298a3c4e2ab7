/*
 * Hands out permission objects and offers a prompt that sends the user to the app's settings.
 * GetPermission creates a new MobileCorePermission on every call, each sharing this service's
 * dialog, thread, device info and event dependencies. Rationale settings made on one returned
 * instance therefore do not carry over to another.
 */
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Container;
using Lantedor.Resources;

using Microsoft.Maui.ApplicationModel;

namespace Lantedor.Mobile.Core.Permissions;

internal class PermissionsService : IPermissionsService
{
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

    public PermissionsService(
        PermissionGrantedEvent permissionGrantedEvent,
        IPageDialogService pageDialogService,
        IThreadService threadService,
        IDeviceInfoService deviceInfoService)
    {
        _pageDialogService = pageDialogService;
        _permissionGrantedEvent = permissionGrantedEvent;
        _threadService = threadService;
        _deviceInfoService = deviceInfoService;
    }

    public IPermission GetPermission(Permission permission)
    {
        return new MobileCorePermission(permission, _permissionGrantedEvent, _pageDialogService, _threadService, _deviceInfoService);
    }

    public async Task AskToGoToPermissionSettingsAsync(Permission permission, string requestPermissionRationale)
    {
        var title = $"{permission.ToText()} {ResourcesProvider.GetString("STE_LABEL_PERMISSION", false)}";
        // The settings message format receives the rationale text first and the permission text
        // second.
        var question = string.Format(ResourcesProvider.GetString("STE_MESSAGE_INFO_PERMISSION_SETTINGS_REDIRECT", false), requestPermissionRationale, permission.ToText());
        var positive = ResourcesProvider.GetString("Str_Settings", false);
        var negative = ResourcesProvider.GetString("STE_LABEL_LATER", false);

        // This starts as false, and any exception from the dialog is swallowed, so a failed dialog
        // counts as declining and the settings screen stays closed.
        var acceptedToGoToSettings = false;
        try
        {
            acceptedToGoToSettings = await _pageDialogService.DisplayAlertAsync(title, question, positive, negative);
        }
        catch
        {
        }

        if (acceptedToGoToSettings)
        {
            // The settings screen is opened only when the dialog returned true, and the call is
            // made on the main thread through the thread service.
            await _threadService.InvokeOnMainThreadAsync(AppInfo.ShowSettingsUI);
        }
    }
}
