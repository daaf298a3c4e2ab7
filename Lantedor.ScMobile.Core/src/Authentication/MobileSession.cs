/*
 * Holds a username, password and session identifier, checked once in the constructor and read-only
 * afterwards.
 */
using System;

namespace Lantedor.ScMobile.Core.Authentication
{
    public class MobileSession
    {
        public string Id { get; private set; }
        public string Password { get; private set; }
        public string Username { get; private set; }

        public MobileSession(string username, string password, string sessionId)
        {
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }

            // Comparison with String.Empty is plain string equality, so a username made only of
            // whitespace still passes.
            if (username == String.Empty)
            {
                throw new ArgumentException("userName cannot be empty", "username");
            }

            // The password may be empty; only null is rejected, unlike the username and the
            // session id.
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            if (sessionId == null)
            {
                throw new ArgumentNullException("sessionId");
            }

            if (sessionId == String.Empty)
            {
                throw new ArgumentException("sessionId cannot be empty", "sessionId");
            }

            this.Username = username;
            this.Password = password;
            this.Id = sessionId;
        }
    }
}
