using System;

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// This class represents the info that need to be stored for Sts connection
    /// </summary>
    public class SollarelConnectionInfo
    {
        /// <summary>
        /// Constructor of <see cref="SollarelConnectionInfo"/>
        /// </summary>
        /// <param name="connectionUri">SollaRel portal's URI.</param>
        /// <param name="contentType">The content type (xml or json).</param>
        /// <param name="language">The user's language.</param>
        /// <param name="filter">The filter applied to the portal response.</param>
        public SollarelConnectionInfo(string email, string mobileKey, Uri connectionUri, string contentType = "application/xml", string language = "en", string filter = "")
        {
            // An empty or null email is rejected, but the mobile key is not checked and may be
            // null or empty.
            if(String.IsNullOrEmpty(email))
            {
                // The parameter name is passed as the message argument, so the exception's
                // ParamName stays unset.
                throw new ArgumentException(nameof(email));
            }

            if (connectionUri == null)
            {
                throw new ArgumentNullException(nameof(connectionUri));
            }

            // Language, filter and content type keep their defaults unless the caller overrides
            // them; the default filter is an empty string.
            LoginEmail = email;

            MobileKey = mobileKey;
            ConnectionUri = connectionUri;
            Language = language;
            Filter = filter;
            ContentType = contentType;
        }

        /// <summary>
        /// Constant that represents the virtual Uri suffix path of the portal api.
        /// </summary>
        public readonly string BaseUrlPath = "api/MobileAppsV2/Clients";

        /// <summary>
        /// Property that represents the Uri of the SollaRel portal.
        /// </summary>
        public Uri ConnectionUri { get; private set; }

        /// <summary>
        /// Property that represents the content type expected by the portal server.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// Property that represents the filter expected by the portal server.
        /// </summary>
        public string Filter { get; private set; }

        /// <summary>
        /// Property that represents the user's language.
        /// </summary>
        public string Language { get; private set; }

        /// <summary>
        /// Property that represents the login email.
        /// </summary>
        public string LoginEmail { get; private set; }

        /// <summary>
        /// Property that represents the key used as password of the portal.
        /// </summary>
        public string MobileKey { get; private set; }

        /// <summary>
        /// This is the only way to change the portal URI after construction, and unlike the
        /// constructor it does not reject null.
        /// </summary>
        public void UpdatePortalInfo(Uri uri)
        {
            ConnectionUri = uri;
        }
    }
}
