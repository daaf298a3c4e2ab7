using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.Authentication
{
    /// <summary>
    /// Authentication Provider interface.  Implementors of this interface
    /// contain knowledge about how to authenticate with a remote server and send requests to it.
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Gets the username, domain, and password of the currently logged in user.
        /// If not logged in, returns null.
        /// </summary>
        ILoginCredentials CurrentCredentials { get; }

        /// <summary>
        /// Attempts a LogIn() to the server from the connection info.
        /// </summary>
        /// <param name="connectionId">Id of the connection.</param>
        /// <param name="failedConnectionInfo">Information about the failed connection.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<RestApiCommandResult<LoginCommandResult>> ReLoginAsync(Guid connectionId, ConnectionInfo failedConnectionInfo, CancellationToken cancellationToken);

        /// <summary>
        /// Logs out from the current connection.
        /// </summary>
        Task<RestApiCommandResult<LogoutCommandResult>> LogoutAsync();
    }

    /// <summary>
    /// Credentials of a ScMobile user.
    /// </summary>
    public interface ILoginCredentials
    {
        /// <summary>
        /// Gets the password.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Gets the server URI of the server to log onto.
        /// </summary>
        Uri ServerUri { get; }

        /// <summary>
        /// Gets the username.
        /// </summary>
        string Username { get; }

        /// <summary>
        /// Id of the persitent <see cref="ServerConfigurationModel"/>.
        /// </summary>
        Guid ServerConfigId { get; set; }
    }

    /// <summary>
    /// Adds first login and connection state to the re-login and logout contract.
    /// </summary>
    public interface IScMobileAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Identifies the connection that ReLoginAsync receives as connectionId.
        /// </summary>
        Guid ConnectionId { get; set; }

        /// <summary>
        /// Connection information for the last <see cref="LoginAsync" />.
        /// </summary>
        ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Attempts to log onto the server with the provided login information.
        /// </summary>
        /// <param name="loginInfo">The <see cref="ScMobileLoginCredentials"/> to use to attempt a login.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Command result.</returns>
        Task<RestApiCommandResult<LoginCommandResult>> LoginAsync(ScMobileLoginCredentials loginInfo, CancellationToken cancellationToken);

        /// <summary>
        /// Updates communications settings on the server for specified serverConfigId.
        /// </summary>
        /// <param name="config">The server configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<RestApiCommandResult<ServerApiCommandResult>> UpdateCommunicationSettingsAsync(ServerConfigurationModel config, CancellationToken cancellationToken);
    }
}
