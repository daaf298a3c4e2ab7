/*
 * Converts a camera tile state into the localized status text shown for it, resolving each known
 * state type to a string resource through the application context. Null input and unlisted state
 * types give an empty string.
 */
using System.Globalization;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using Android.App;

namespace Lantedor.ScMobile.Android.Core
{
    public class CameraTileStateMessageConverter : IBindingConverter<CameraTileStateBase, string>
    {
        public string Convert(CameraTileStateBase source)
        {
            if (source == null) return string.Empty;

            var result = source.StateType;
            // The message is chosen only by StateType, so a state object's other data is ignored
            // except in the buffering case.
            switch (result)
            {
                case CameraTileStateType.Disconnected:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraInitializing);
                // Both of these states show the same contacting-server label.
                case CameraTileStateType.InitialisingPlayback:
                case CameraTileStateType.StartingVideo:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraContactingServer);
                case CameraTileStateType.FirstStart:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraPleaseWait);
                case CameraTileStateType.Standby:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraOffline);
                case CameraTileStateType.Paused:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraStreamStopped);
                case CameraTileStateType.Blocked:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraStreamBlocked);
                case CameraTileStateType.Buffering:
                    var buffered = global::Android.App.Application.Context.GetString(Resource.String.LabelCameraBuffering);
                    // Buffering is the only case that reads more than the type: it casts the
                    // source to CameraTileStateBuffering and formats its Progress into the
                    // resource text with invariant culture, so a Buffering type on any other
                    // subclass throws an invalid cast.
                    return string.Format(CultureInfo.InvariantCulture, buffered, ((CameraTileStateBuffering)source).Progress);
                case CameraTileStateType.NoVideoAvailable:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraNoVideo);
                case CameraTileStateType.EndOfStreamReached:
                    return global::Android.App.Application.Context.GetString(Resource.String.LabelCameraEndReached);
            }

            // Any state type without a case above falls through to here and shows no text.
            return string.Empty;
        }
    }
}
