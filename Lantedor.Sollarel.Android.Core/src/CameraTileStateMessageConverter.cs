/*
 * Produces the status label shown over a camera tile for its current state. The state's type
 * selects an Android string resource, which is read through the application context. For
 * buffering, the state's progress value is also inserted into the label. A null input, or a type
 * without a case, gives an empty string.
 */
using System;
using System.Globalization;
using Android.App;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraTileStateMessageConverter : IBindingConverter<CameraTileStateBase, string>
    {
        public string Convert(CameraTileStateBase source)
        {
            if (source == null)
            {
                return string.Empty;
            }

            string result;

            switch (source.StateType)
            {
                case CameraTileStateType.Starting:
                    result = Application.Context.GetString(Resource.String.LabelCameraInitializing);
                    break;

                case CameraTileStateType.Contacting:
                // None shares the contacting-server label, so a tile with no state yet reads as
                // contacting the server.
                case CameraTileStateType.None:
                    result = Application.Context.GetString(Resource.String.LabelCameraContactingServer);
                    break;

                // Error states show a please-wait label here; the error text itself comes from
                // CameraTileStateErrorConverter.
                case CameraTileStateType.Error:
                    result = Application.Context.GetString(Resource.String.LabelCameraPleaseWait);
                    break;

                case CameraTileStateType.CameraOffline:
                    result = Application.Context.GetString(Resource.String.LabelCameraOffline);
                    break;

                case CameraTileStateType.Stopped:
                    result = Application.Context.GetString(Resource.String.LabelCameraStreamStopped);
                    break;

                case CameraTileStateType.CameraBlocked:
                    result = Application.Context.GetString(Resource.String.LabelCameraStreamBlocked);
                    break;

                case CameraTileStateType.Buffering:
                    string messageBuffering = Application.Context.GetString(Resource.String.LabelCameraBuffering);
                    // The cast assumes every Buffering-typed state is a CameraTileStateBuffering;
                    // any other type would throw InvalidCastException. Progress is formatted into
                    // the resource's placeholder with the invariant culture.
                    messageBuffering = string.Format(CultureInfo.InvariantCulture, messageBuffering, ((CameraTileStateBuffering)source).Progress);
                    result = messageBuffering;
                    break;

                case CameraTileStateType.NoVideo:
                    result = Application.Context.GetString(Resource.String.LabelCameraNoVideo);
                    break;

                case CameraTileStateType.EndReached:
                    result = Application.Context.GetString(Resource.String.LabelCameraEndReached);
                    break;

                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }
    }
}
