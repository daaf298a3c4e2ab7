/*
 * Hides the keyboard and reports whether it is showing. It raises events for a size change, given
 * as a float, and for will-show and showed.
 */
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface IKeyboardService
    {
        event EventHandler<float> KeyboardSizeChanged;

        void HideKeyboard();

        bool IsKeyboardShowing();

        event EventHandler KeyboardShowed;

        event EventHandler KeyboardWillShow;
    }
}
