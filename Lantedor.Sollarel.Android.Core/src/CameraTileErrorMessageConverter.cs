/*
 * Declares an internal converter type in the Android core namespace that has no members.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

namespace Lantedor.Sollarel.Android.Core
{
    internal class CameraTileErrorMessageConverter
    {
    }
}
