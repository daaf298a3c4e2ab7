/*
 * Issues an authenticated GET to "StreamUploadRequest" whose reply is typed as
 * StreamUploadRequestResult; all sending and parsing come from the base class.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class StreamUploadRequestCommand : ScMobileAuthenticatedGetCommand<StreamUploadRequestResult>
    {
        public StreamUploadRequestCommand(ConnectionInfo connectionInfo) : base(connectionInfo, "StreamUploadRequest")
        {
        }
    }
}
