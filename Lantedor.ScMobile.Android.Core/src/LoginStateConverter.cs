/*
 * Binding converters that give views a login state's error text, its progress text and an inverted
 * in-progress flag.
 */
using Lantedor.Mobile.Core.Android.Mvvm;

namespace Lantedor.ScMobile.Android.Core
{
    public class LoginStateErrorConverter : IBindingConverter<LoginStateBase, string>
    {
        public string Convert(LoginStateBase value)
        {
            return value.ErrorMessage;
        }
    }

    public class LoginStateInProgressConverter : IBindingConverter<LoginStateBase, bool>
    {
        public bool Convert(LoginStateBase value)
        {
            // Inverted: true while no login is running, false during one.
            return !value.LoginInProgress;
        }
    }

    public class LoginStateProgressConverter : IBindingConverter<LoginStateBase, string>
    {
        public string Convert(LoginStateBase value)
        {
            return value.ProgressMessage;
        }
    }
}
