using System;

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// Describes the minimal set of information used to logon, whether it is to
    /// a Sollarel server to a Security Center Directory.
    /// </summary>
    public interface ISollarelLoginCredentials
    {
        /// <summary>
        /// Gets the Server configuration id
        /// </summary>
        /// <value>The server configuration id.</value>
        Guid ServerConfigId { get; }

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>The username.</value>
        string Username { get; }

        /// <summary>
        /// Gets the password. This value might be <c>null</c>.
        /// </summary>
        string Password { get; }
    }
}
