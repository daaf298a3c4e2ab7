/*
 * Shows long or short Android toasts through one helper, using the current activity as the
 * context.
 */
using Android.Widget;

namespace Lantedor.Mobile.Core.Services;

internal sealed class ToastPresenter : IToastPresenter
{
    private readonly IApplicationContextProvider _applicationContextProvider;

    public ToastPresenter(IApplicationContextProvider applicationContextProvider)
    {
        _applicationContextProvider = applicationContextProvider;
    }

    public void DisplayLongToast(string message)
    {
        MakeToast(message, ToastLength.Long);
    }

    public void DisplayShortToast(string message)
    {
        MakeToast(message, ToastLength.Short);
    }

    private void MakeToast(string message, ToastLength toastLength)
    {
        // Show is skipped only if MakeText returns null.
        Toast.MakeText(_applicationContextProvider.Activity, message, toastLength)?.Show();
    }
}
