/*
 * Controls the soft keyboard through the InputMethodManager of the current activity. HideKeyboard
 * closes the keyboard for the focused view's window and then drops focus. IsKeyboardShowing
 * reports whether the input method is accepting text.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Responsible of native keyboard management
/// </summary>
internal sealed class KeyboardService : IKeyboardService
{
    private readonly IApplicationContextProvider _applicationContextProvider;

    public event EventHandler? KeyboardShowed;
    public event EventHandler? KeyboardWillShow;
    public event EventHandler<float> KeyboardSizeChanged;

    public KeyboardService(IApplicationContextProvider applicationContextProvider)
    {
        _applicationContextProvider = applicationContextProvider;
    }

    /// <inheritdoc/>
    public void HideKeyboard()
    {
        // With no current activity, the InputMethodManager lookup yields null and the method
        // returns early.
        Activity? mainActivity = GetMainActivity();
        InputMethodManager? inputMethodManager = GetInputMethodManager(mainActivity);

        if (inputMethodManager is null)
        {
            return;
        }

        // The token is null when no view has focus, and the ClearFocus call below is then skipped
        // as well.
        IBinder? windowToken = mainActivity.CurrentFocus?.WindowToken;
        inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
        // Focus is cleared after the hide request, so the view does not keep focus once the
        // keyboard is gone.
        mainActivity.CurrentFocus?.ClearFocus();
    }

    public bool IsKeyboardShowing()
    {
        InputMethodManager? imm = GetInputMethodManager();
        // No activity or no manager counts as not showing.
        return imm?.IsAcceptingText ?? false;
    }

    private Activity? GetMainActivity()
    {
        return _applicationContextProvider.Activity;
    }

    private InputMethodManager? GetInputMethodManager()
    {
        return _applicationContextProvider.Activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
    }

    /// <summary>
    /// The static overload works from any Context, so HideKeyboard can reuse the activity it
    /// already fetched.
    /// </summary>
    private static InputMethodManager? GetInputMethodManager(Context? activity)
    {
        return activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
    }
}
