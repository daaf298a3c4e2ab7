using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Languages;

namespace Lantedor.Mobile.Net.RestApi
{
    // NOTE: If changing these codes, change the same in RestApiClient project

    /// <summary>
    /// Define the RestApi error codes.
    /// </summary>
    public enum RestApiCode
    {
        /// <summary>
        /// The numeric values are a contract with clients; ranges group them, for example 6000 and
        /// up for client-side codes.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// HTTP unauthorized.
        /// </summary>
        HttpUnauthorized = 401,

        /// <summary>
        /// The confirmation required.
        /// </summary>
        ConfirmationRequired = 501,

        /// <summary>
        /// Security Center error.
        /// </summary>
        SecurityCenterError = 1000,

        /// <summary>
        /// The license error.
        /// </summary>
        LicenseError = 5000,

        /// <summary>
        /// Client does not require reporting an error.
        /// </summary>
        ClientNoError = 6000,

        /// <summary>
        /// Client error.
        /// </summary>
        [Enumeration(ResourceId = LanguageResourceId.ASP_CLIENT_ERROR)]
        ClientError = 6001,

        /// <summary>
        /// Client device information invalid.
        /// </summary>
        [Enumeration(ResourceId = LanguageResourceId.ASP_CLIENT_DEVICE_INFO_INVALID)]
        ClientDeviceInfoInvalid = 6002,

        /// <summary>
        /// Client id required.
        /// </summary>
        [Enumeration(ResourceId = LanguageResourceId.ASP_CLIENT_ID_REQUIRED)]
        ClientIdRequired = 6003,
    }
}
