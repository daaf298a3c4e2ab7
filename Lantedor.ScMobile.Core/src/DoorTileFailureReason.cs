/*
 * Lists the failure reasons passed to the door tile context's SetErrorState overloads.
 */
namespace Lantedor.ScMobile.Core
{
    public enum DoorTileFailureReason
    {
        None,
        InvalidCredentials,
        InvalidServerCertificate,
        CannotContactServer,
        NetworkNotReachable,
        UnexpectedError,
        LostConnection,
        ServerError,
        NoBoundary
    }
}
