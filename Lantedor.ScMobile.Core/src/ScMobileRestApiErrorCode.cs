namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Error codes returned by the server. Values are fixed because they are compared with server
    /// responses.
    /// </summary>
    public enum ScMobileRestApiErrorCode
    {
        /// <summary>
        /// Zero is the default value, used when no code could be read.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Standard HTTP 401 Unauthorized code
        /// </summary>
        HttpUnauthorized = 401,

        /// <summary>
        /// HTTP 501 Not Implemented code: confirmation required for action.
        /// </summary>
        ConfirmationRequired = 501,

        /// <summary>
        /// There was an internal error in Security Center.
        /// </summary>
        SecurityCenterError = 1000,

        /// <summary>
        /// Requested item does not exist.
        /// </summary>
        EntityDoesNotExist = 1001,

        /// <summary>
        /// Insufficient privileges to perform the operation.
        /// </summary>
        InsufficientPrivileges = 1002,

        /// <summary>
        /// An error specific to the operation tool place.
        /// </summary>
        SpecificError = 1003,

        /// <summary>
        /// Dependent directory service is currently unavailable.
        /// </summary>
        DirectoryUnavailable = 1004,

        /// <summary>
        /// The expected response from a remote endpoint was not received in a timely fashion.
        /// </summary>
        MessageTimeout = 1005,

        /// <summary>
        /// Server configurations has change on our redirected server.
        /// </summary>
        ConfigurationChange = 1006,

        /// <summary>
        /// The action could not be performed on the target
        /// </summary>
        UnableToPerformAction = 1007,

        /// <summary>
        /// Error related to an invalid, inactive or expired license.
        /// </summary>
        LicenseError = 5000,

        /// <summary>
        /// A client error code that specify the operated successfully.
        /// </summary>
        ClientNoError = 6000,

        /// <summary>
        /// A client error.
        /// </summary>
        ClientError = 6001,

        /// <summary>
        /// DeviceInfo information passed to the client is invalid.
        /// </summary>
        ClientDeviceInfoInvalid = 6002,

        /// <summary>
        /// Error when the request require a clientId
        /// </summary>
        ClientIdRequired = 6003,

        /// <summary>
        /// Error when trying to convert a datetime in a timezone
        /// </summary>
        InvalidDateTimeForTimezone = 6004
    }
}
