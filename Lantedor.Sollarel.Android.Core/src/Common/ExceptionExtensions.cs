/*
 * Turns an exception into the text shown to the user. REST API errors may pass their own message
 * through, and an HTTP 401 becomes the invalid-credentials text. Connection and reachability
 * failures get their own texts, and anything else gets the generic unknown-error text.
 */
using System;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.Sollarel.Android.Core.Common
{
    /// <summary>
    /// Extensions that can be applied to exceptions.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Gets the user friendly error message to display for the given exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="isPortalError">if set to true [is portal error].</param>
        /// <returns>The standard string to display to the user.</returns>
        public static string GetErrorMessage(this Exception exception, bool isPortalError)
        {
            string userMessage;
            // Order matters here: when isPortalError is true, the API's own message is returned
            // even for an HTTP 401.
            if (exception is RestApiResponseException)
            {
                var apiError = (RestApiResponseException)exception;
                if (isPortalError)
                {
                    userMessage = apiError.Message;
                }
                else if (!apiError.IsHttpError)
                {
                    // API errors that are not HTTP errors also pass their own message through.
                    userMessage = apiError.Message;
                }
                else if (apiError.ErrorCode == (int)System.Net.HttpStatusCode.Unauthorized)
                {
                    userMessage = global::Android.App.Application.Context.GetString(Resource.String.LoginStateInvalidCredentials);
                }
                else
                {
                    // Any other HTTP status, such as 500, falls back to the generic unknown-error
                    // text.
                    userMessage = global::Android.App.Application.Context.GetString(Resource.String.LoginStateUnknownException);
                }
            }
            else if (exception is ConnectionErrorException)
            {
                var connError = exception as ConnectionErrorException;
                // The provider is resolved on every call. The exception object itself is the
                // format argument, so a placeholder in the white-label string receives its
                // ToString text.
                var whiteLabelProvider = DependencyResolver.Container.Resolve<IWhiteLabelProvider>();
                userMessage =
                    $@"{string.Format(whiteLabelProvider.Strings.LoginStateCannotContactServer, connError)}";
            }
            else if (exception is NetworkReachabilityException)
            {
                userMessage = global::Android.App.Application.Context.GetString(Resource.String.LoginStateNetworkNotReachable);
            }
            else
            {
                // Every other exception gets the generic text, whatever its own message says.
                userMessage = global::Android.App.Application.Context.GetString(Resource.String.LoginStateUnknownException);
            }

            return userMessage;
        }
    }
}
