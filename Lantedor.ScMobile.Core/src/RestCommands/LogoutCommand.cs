/*
 * Sends an authenticated POST to "users?action=logout" with an empty body and a five-second
 * timeout, passing null as the last base argument.
 */
using System;
using System.Collections.Generic;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class LogoutCommand : ScMobileAuthenticatedPostCommand<LogoutCommandResult>
    {
        public LogoutCommand(ConnectionInfo connectionInfo) : base(connectionInfo, TimeSpan.FromSeconds(5.0), "users", new byte[0], null)
        {
            this.QueryStringParameters.Add(new KeyValuePair<string, string>("action", "logout"));
        }
    }
}
