/*
 * Describes a server by its base URL, API version string, API level and full version string, all
 * fixed at construction after null and range checks. The URL is cut down to scheme, host and port.
 */
using System;

namespace Lantedor.ScMobile.Core.Authentication
{
    public class ScMobileServerInformation
    {
        #region Constants

        /// <summary>
        /// ScMobile server API base URL path
        /// </summary>
        public const string BaseUrlPath = "gscmapi";

        #endregion Constants

        #region Public Properties

        public string ApiVersion { get; private set; }

        public string FullVersion { get; private set; }

        public int ApiLevel { get; private set; }

        public Uri ServerUrl { get; private set; }

        #endregion Public Properties

        #region Public Constructors
        public ScMobileServerInformation(Uri serverUri, string serverApiVersion, int apiLevel = 0, string fullServerVersion = "")
        {
            if (serverUri == null)
            {
                throw new ArgumentNullException("serverUri");
            }

            if (serverApiVersion == null)
            {
                throw new ArgumentNullException("serverApiVersion");
            }

            // Negative API levels are rejected; zero, the default, is accepted.
            if (apiLevel < 0)
            {
                throw new ArgumentNullException("apiLevel");
            }

            if (fullServerVersion == null)
            {
                throw new ArgumentNullException("fullServerVersion");
            }

            // Path, query and fragment are dropped. When the input gives no port, Uri.Port yields
            // the default port for the scheme, such as 443 for https, and that port is then
            // written out explicitly in ServerUrl.
            ServerUrl = new Uri(string.Format("{0}://{1}:{2}", serverUri.Scheme, serverUri.Host, serverUri.Port));

            ApiVersion = serverApiVersion;

            ApiLevel = apiLevel;

            FullVersion = fullServerVersion;
        }

        #endregion Public Constructors
    }
}
