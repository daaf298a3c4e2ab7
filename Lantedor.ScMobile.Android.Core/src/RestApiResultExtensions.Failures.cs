using System;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The failure half of <see cref="RestApiResultExtensions"/>: the reason of a failed REST call
    /// from its exception.
    /// </summary>
    public static partial class RestApiResultExtensions
    {
        /// <summary>
        /// Checks run in order, so an exception matching several types gets the first reason. Only
        /// an HTTP 401 gives Unauthorized, and other REST errors give RestApiError. Null and every
        /// other exception give UnexpectedError.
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
                return response.IsHttpError && response.ErrorCode == 401 ? RestCallFailureReason.Unauthorized : RestCallFailureReason.RestApiError;
            }
            return RestCallFailureReason.UnexpectedError;
        }
    }
}
