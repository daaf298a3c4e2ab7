/*
 * Shows a modal Android text input dialog and returns a task that finishes when a button is
 * tapped. The dialog is built on the main thread with the current activity. The positive button
 * completes the task with the edited text. The negative button cancels it, so awaiting it throws
 * TaskCanceledException. The dialog is not cancelable, so only its buttons end it.
 */
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Android.Views.InputMethods;
using Android.Widget;

namespace Lantedor.Mobile.Core.Services;

internal class NativePageDialogService : INativePageDialogService
{
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IThreadService _threadService;
    private readonly IDeviceDisplayInfoService _deviceDisplayInfoService;

    public NativePageDialogService(IApplicationContextProvider applicationContextProvider, IThreadService threadService, IDeviceDisplayInfoService deviceDisplayInfoService)
    {
        _applicationContextProvider = applicationContextProvider;
        _threadService = threadService;
        _deviceDisplayInfoService = deviceDisplayInfoService;
    }

    public Task<string> ShowInputDialog(string title, string text, string ok, string cancel, int maxLength = -1)
    {
        // The completion source ties the callback-based dialog to the returned task; the caller
        // gets the task at once, before the dialog is shown.
        var tcs = new TaskCompletionSource<string>();

        _threadService.InvokeOnMainThread(() =>
        {
            // Converts 20 density units to pixels; a density of 2.5 gives 50 px.
            var padding = (int)(20 * _deviceDisplayInfoService.CurrentDisplayInfo.Density);
            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(_applicationContextProvider.Activity ?? throw new InvalidOperationException("Activity not found"));
            EditText? edit = new EditText(_applicationContextProvider.Activity) { Text = text };
            // Any negative maxLength, such as the default -1, adds no length filter; 0 allows no
            // characters at all.
            if (maxLength >= 0)
            {
                edit.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLength) });
            }
            var dialog = builder.SetTitle(title)
                                .SetCancelable(false)
                                .SetPositiveButton(ok, (_, _) =>
                                {
                                    // The TrySet calls cannot throw if the task is already
                                    // complete.
                                    tcs.TrySetResult(edit.Text);
                                })
                                .SetNegativeButton(cancel, (_, _) =>
                                {
                                    tcs.TrySetCanceled();
                                })
                                .Create();
            // Padding needs to be handled explicitly, see https://github.com/xamarin/Xamarin.Forms/issues/13403
            dialog!.SetView(edit, padding, 0, padding, 0);
            // The edit view and padding are set before Show, so the dialog appears with the field
            // in place.
            dialog.Show();
        });

        return tcs.Task;
    }
}
