using System;
using Android.App;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Failure reasons of REST results and their texts (as in the ScMobile copy, plus the access
    /// denied and not found reasons the Sollarel browsers tell apart).
    /// </summary>
    public static class RestApiResultExtensions
    {
        /// <summary>
        /// Only the reasons listed get their own text; any other reason, None included, gets the
        /// unexpected-error text.
        /// </summary>
        public static string GetDescription(this RestCallFailureReason reason)
        {
            int id;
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
                case RestCallFailureReason.AccessDenied:
                    id = Resource.String.RestFailureAccessDenied;
                    break;
                default:
                    id = Resource.String.RestFailureUnexpectedError;
                    break;
            }
            return Application.Context.GetString(id);
        }

        /// <summary>
        /// A succeeded result gives None whatever Error holds. On failure a null Error still works:
        /// the extension call on null matches none of the type checks and gives UnexpectedError.
        /// </summary>
        public static RestCallFailureReason GetFailureReason<T>(this RestApiCommandResult<T> result)
        {
            return result.Succeeded ? RestCallFailureReason.None : result.Error.GetFailureReason();
        }

        /// <summary>
        /// The type checks run in this order and the first match wins, so an exception type that
        /// derives from more than one of these is mapped by the earliest check.
        /// </summary>
        public static RestCallFailureReason GetFailureReason(this Exception error)
        {
            if (error is OperationCanceledException)
            {
                return RestCallFailureReason.Cancelled;
            }
            if (error is CertificateErrorException)
            {
                return RestCallFailureReason.InvalidServerCertificate;
            }
            if (error is NetworkReachabilityException)
            {
                return RestCallFailureReason.NetworkNotReachable;
            }
            if (error is ConnectionErrorException)
            {
                return RestCallFailureReason.CannotContactServer;
            }
            if (error is RestApiResponseException response)
            {
                // ErrorCode is read as an HTTP status. 401, 403 and 404 have their own reasons,
                // and any other code is a generic REST error.
                switch (response.ErrorCode)
                {
                    case 401: return RestCallFailureReason.Unauthorized;
                    case 403: return RestCallFailureReason.AccessDenied;
                    case 404: return RestCallFailureReason.NotFound;
                    default: return RestCallFailureReason.RestApiError;
                }
            }
            return RestCallFailureReason.UnexpectedError;
        }
    }
}
