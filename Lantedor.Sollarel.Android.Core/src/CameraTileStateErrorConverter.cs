/*
 * Turns a camera tile state into the error text shown to the user. Only error states produce text.
 * An explicit message wins; otherwise the failure reason picks an Android string resource, and the
 * error's arguments are filled into it when any are present. Every other state, including null,
 * gives an empty string.
 */
using System;
using System.Globalization;
using SD = System.Drawing;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using CameraTileStateBase = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateBase;
using CameraTileStateError = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateError;
using CameraTileFailureReason = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileFailureReason;

using Lantedor.Mobile.Core.Android.Mvvm;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraTileStateErrorConverter : IBindingConverter<CameraTileStateBase, string>
    {
        public string Convert(CameraTileStateBase state)
        {
            var error = state as CameraTileStateError;
            if (error != null)
            {
                // A non-empty message is returned unchanged, and the error's arguments are not
                // applied to it.
                if (!string.IsNullOrEmpty(error.Message))
                {
                    return error.Message;
                }

                var resourceId = 0;

                switch (error.Reason)
                {
                    case CameraTileFailureReason.ServerError:
                        resourceId = Resource.String.CameraTileServerError;
                        break;

                    case CameraTileFailureReason.NoBoundary:
                        resourceId = Resource.String.CameraTileNoBoundary;
                        break;

                    case CameraTileFailureReason.NetworkNotReachable:
                        resourceId = Resource.String.RestFailureNetworkNotReachable;
                        break;

                    case CameraTileFailureReason.LostConnection:
                        resourceId = Resource.String.CameraTileConnectionLost;
                        break;

                    case CameraTileFailureReason.InvalidServerCertificate:
                        resourceId = Resource.String.RestFailureInvalidServerCertificate;
                        break;

                    case CameraTileFailureReason.InvalidCredentials:
                        resourceId = Resource.String.RestFailureUnauthorized;
                        break;

                    case CameraTileFailureReason.CannotContactServer:
                        resourceId = Resource.String.RestFailureCannotContactServer;
                        break;

                    case CameraTileFailureReason.InsufficientLivePrivileges:
                        resourceId = Resource.String.CameraTileInsufficientLivePrivileges;
                        break;

                    case CameraTileFailureReason.InsufficientPlaybackPrivileges:
                        resourceId = Resource.String.CameraTileInsufficientPlaybackPrivileges;
                        break;

                    default:
                        // A reason without its own case falls back to a stream-stopped text when
                        // the underlying error is a Java end-of-file exception, and to a generic
                        // unexpected-error text otherwise.
                        resourceId = error.Error is Java.IO.EOFException ? Resource.String.CameraTileStreamStopped : Resource.String.CameraTileUnexpectedError;

                        break;
                }

                var format = Application.Context.GetString(resourceId);

                // The arguments are formatted with the invariant culture. Without arguments the
                // resource text is returned as is, so any placeholders in it stay literal.
                if (error.Arguments != null)
                {
                    format = string.Format(CultureInfo.InvariantCulture, format, error.Arguments);
                }

                return format;
            }

            return string.Empty;
        }
    }
}
