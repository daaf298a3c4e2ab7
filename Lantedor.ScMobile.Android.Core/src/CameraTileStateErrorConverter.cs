/*
 * Turns a camera tile state into the error text shown on the tile. States that are not errors give
 * an empty string. An error that carries its own message returns that message unchanged. Otherwise
 * the failure reason picks a localized string resource, which is filled in with the error's
 * arguments when there are any.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Text;
using Android.App;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using Java.IO;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Convert a <see cref="CameraTileStateBase"/> state as a string for the display on a layout object
    /// </summary>
    public class CameraTileStateErrorConverter : IBindingConverter<CameraTileStateBase, string>
    {
        /// <summary>
        /// Converts the specified <paramref name="state"/> into a <see cref="String"/> representing the error if
        /// available
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>The error <see cref="String"/> if available, <see cref="string.Empty"/> otherwise</returns>
        public string Convert(CameraTileStateBase state)
        {
            // Only the error state has text to show; any other state, and a null state (the `as`
            // cast gives null), falls through to the empty string at the end.
            var error = state as CameraTileStateError;
            if (error != null)
            {
                // A message supplied by the error takes priority and is returned as is, so its
                // Arguments are never applied to it.
                if (!string.IsNullOrEmpty(error.Message))
                {
                    return error.Message;
                }

                int resourceId;
                switch (error.Reason)
                {
                    case CameraTileFailureReason.ServerError:
                        resourceId = Resource.String.CameraTileServerError;
                        break;
                    case CameraTileFailureReason.NoArchiveBoundary:
                        resourceId = Resource.String.CameraTileNoBoundary;
                        break;
                    case CameraTileFailureReason.NotReachable:
                        resourceId = Resource.String.RestFailureNetworkNotReachable;
                        break;
                    case CameraTileFailureReason.ConnectionLost:
                        resourceId = Resource.String.CameraTileConnectionLost;
                        break;
                    case CameraTileFailureReason.InvalidServerCertificate:
                        resourceId = Resource.String.RestFailureInvalidServerCertificate;
                        break;
                    case CameraTileFailureReason.Unauthorized:
                        resourceId = Resource.String.RestFailureUnauthorized;
                        break;
                    case CameraTileFailureReason.CannotContactServer:
                        resourceId = Resource.String.RestFailureCannotContactServer;
                        break;
                    case CameraTileFailureReason.InsufficientLivePrivilege:
                        resourceId = Resource.String.CameraTileInsufficientLivePrivileges;
                        break;
                    case CameraTileFailureReason.InsufficientPlaybackPrivilege:
                        resourceId = Resource.String.CameraTileInsufficientPlaybackPrivileges;
                        break;
                    // Reasons not listed above go here. A Java end-of-file exception as the
                    // underlying error means the stream ended, so it reads as "stream stopped".
                    // Any other error, including a null Error, gives the generic unexpected-error
                    // text.
                    default:
                        resourceId = error.Error is EOFException
                                         ? Resource.String.CameraTileStreamStopped
                                         : Resource.String.CameraTileUnexpectedError;
                        break;
                }

                // The application context is used for the lookup, so no activity is needed to
                // resolve the resource.
                var stateError = global::Android.App.Application.Context.GetString(resourceId);
                // When Arguments is set, the resource text acts as a composite format string, so
                // its placeholders must match the arguments or string.Format throws. The invariant
                // culture keeps the formatting of numbers and dates the same whatever the device
                // locale.
                if (error.Arguments != null)
                {
                    stateError = string.Format(CultureInfo.InvariantCulture, stateError, error.Arguments);
                }
                return stateError;
            }
            return string.Empty;
        }
    }
}
