/*
 * Carries one HTTP error, with its status code, target and source, to SdlWorkflow, which records
 * it; IsPostNeeded lets senders skip codes that are not treated as errors.
 */
using System;
using System.Net;

namespace Lantedor.Mobile.Net.SDL
{
    /// <summary>
    /// Informs the state manager of an HTTP error.
    /// </summary>
    [Serializable]
    public class HttpErrorNotification
    {
        public int StatusCode { get; private set; }
        public string Target { get; private set; }
        public string Source { get; private set; }

        public HttpErrorNotification(HttpStatusCode code, string target, string source)
        {
            // The code is stored as its number, so NotFound becomes 404; a null target or source
            // becomes an empty string.
            StatusCode = (int)code;
            Target = target ?? string.Empty;
            Source = source ?? string.Empty;
        }

        /// <summary>
        /// Returns false only for 100, 200, 302 and 304; every other code, including 201 or 404,
        /// returns true.
        /// </summary>
        public static bool IsPostNeeded(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Continue:
                case HttpStatusCode.OK:
                case HttpStatusCode.Found:
                case HttpStatusCode.NotModified:
                    return false;
                default:
                    return true;
            }
        }
    }
}
