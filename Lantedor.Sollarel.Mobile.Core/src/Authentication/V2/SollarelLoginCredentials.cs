using System;
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// Concrete <see cref="ILoginCredentials"/> type containing information a user uses to logon on Sollarel server.
    /// </summary>
    public class SollarelLoginCredentials : ILoginCredentials, ISollarelLoginCredentials
    {
        /// <summary>
        /// The sollarel config id
        /// </summary>
        public const string SollarelServerConfigId = "781F8040-FC42-4915-A3E3-E1068944A4DD";

        /// <summary>
        /// Gets the password. This value might be <c>null</c>.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the Server configuration id that is used to generate server's uri
        /// </summary>
        /// <value>The Server configuration id.</value>
        public Guid ServerConfigId { get; set; }

        /// <summary>
        /// Gets the server Uri
        /// </summary>
        /// <value>The server URI.</value>
        public Uri ServerUri { get; private set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; private set; }

        /// <summary>
        /// ServerConfigId is always set from the fixed Sollarel constant here, though its setter
        /// stays public and callers may replace it later.
        /// </summary>
        public SollarelLoginCredentials(string username, string password)
        {
            Username = username;
            Password = password;
            // Guid.Parse runs on every construction; changing the constant to an invalid format
            // would throw a FormatException here.
            ServerConfigId = Guid.Parse(SollarelServerConfigId);
        }
    }
}
