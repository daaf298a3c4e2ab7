/*
 * Issues a GET for "ServerApiVersion" against the given Uri, needing no ConnectionInfo and adding
 * nothing beyond the base class.
 */
namespace Lantedor.ScMobile.Core.RestCommands
{
    using Lantedor.ScMobile.Core.RestApi;
    using Lantedor.ScMobile.Core.RestCommands.Xml;
    using System;

    public class ServerApiCommand : ScMobileRestApiGetCommand<ServerApiCommandResult>
    {
        public ServerApiCommand(Uri uri) : base(uri, "ServerApiVersion")
        {
        }
    }
}
