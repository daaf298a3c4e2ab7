/*
 * Reasons a camera tile enters its error state, passed to SetErrorState. None is zero and the rest
 * follow in declared order, so inserting a member shifts later values.
 */
using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    [Ignore]
    public enum CameraTileFailureReason
    {
        None = 0,
        InvalidCredentials,
        InvalidServerCertificate,
        CannotContactServer,
        NetworkNotReachable,
        UnexpectedError,
        InsufficientLivePrivileges,
        InsufficientPlaybackPrivileges,
        LostConnection,
        ServerError,
        NoBoundary,
    }
}
