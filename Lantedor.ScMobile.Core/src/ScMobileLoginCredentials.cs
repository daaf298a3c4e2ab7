/*
 * Holds the values of one login attempt, fixed at construction, plus a server configuration id
 * that callers may assign afterwards.
 */
using Lantedor.ScMobile.Core.Authentication;
using System;

namespace Lantedor.ScMobile.Core
{
    public class ScMobileLoginCredentials : ILoginCredentials
    {
        public string Password { get; private set; }

        public bool PasswordVerified { get; private set; }

        public bool PushAlarms { get; private set; }

        public Uri ServerUri { get; private set; }

        public string Username { get; private set; }

        public Guid ServerConfigId { get; set; }

        public ScMobileLoginCredentials(string username, string password, bool passwordVerified, bool pushAlarms, Uri serverUri)
        {
            Username = username;
            Password = password;
            PasswordVerified = passwordVerified;
            PushAlarms = pushAlarms;
            ServerUri = serverUri;
            // Starts as Guid.Empty; ServerConfigId is the only property with a public setter, so
            // it is assigned after construction.
            ServerConfigId = Guid.Empty;
        }
    }
}
