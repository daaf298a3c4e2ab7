/*
 * Lists the reasons a camera tile can fail, with explicit numeric values from 0 to 10.
 */
namespace Lantedor.ScMobile.Core
{
    public enum CameraTileFailureReason
    {
        None = 0,
        InvalidCredentials = 1, 
        InvalidServerCertificate = 2,        
        CannotContactServer = 3,
        NetworkNotReachable = 4,
        UnexpectedError = 5,
        InsufficientLivePrivileges = 6,
        InsufficientPlaybackPrivileges = 7,        
        LostConnection = 8,
        ServerError = 9,
        NoBoundary = 10, 
        // Names Lantedor.ScMobile.Android.Core uses for the same reasons.
        NoArchiveBoundary = NoBoundary, NotReachable = NetworkNotReachable, ConnectionLost = LostConnection, Unauthorized = InvalidCredentials,
        /// <summary>
        /// Aliases share the underlying values, so they compare equal to their targets, and
        /// Enum.ToString on such a value may return either name.
        /// </summary>
        InsufficientLivePrivilege = InsufficientLivePrivileges, InsufficientPlaybackPrivilege = InsufficientPlaybackPrivileges,
    }
}
