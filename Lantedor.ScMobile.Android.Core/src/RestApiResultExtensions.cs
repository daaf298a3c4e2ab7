/*
 * Android-side helpers for REST results: one turns a failure reason into localized text, and one
 * reads the failure reason off a command result.
 */
using Android.App;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    public static partial class RestApiResultExtensions
    {
        /// <summary>
        /// Maps each known reason to a string resource and reads that string from the application
        /// context. None and any other unlisted reason fall through to the unexpected-error text.
        /// </summary>
        public static string GetDescription(this RestCallFailureReason reason)
        {
            int id = 0;
            switch (reason)
            {
                case RestCallFailureReason.CannotContactServer:
                    id = Resource.String.RestFailureCannotContactServer;
                    break;

                case RestCallFailureReason.InvalidServerCertificate:
                    id = Resource.String.RestFailureInvalidServerCertificate;
                    break;

                case RestCallFailureReason.NetworkNotReachable:
                    id = Resource.String.RestFailureNetworkNotReachable;
                    break;

                case RestCallFailureReason.Cancelled:
                    id = Resource.String.RestFailureCancelled;
                    break;

                case RestCallFailureReason.Unauthorized:
                    id = Resource.String.RestFailureUnauthorized;
                    break;

                default:
                    id = Resource.String.RestFailureUnexpectedError;
                    break;
            }
            return Application.Context.GetString(id);
        }

        /// <summary>
        /// Returns None for a successful result and otherwise asks the result's error for its
        /// reason, so Error is read only on failure.
        /// </summary>
        public static RestCallFailureReason GetFailureReason<T>(this RestApiCommandResult<T> result)
        {
            if (!result.Succeeded)
            {
                return result.Error.GetFailureReason();
            }
            return RestCallFailureReason.None;
        }
    }
}
