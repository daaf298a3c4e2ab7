using System.Net;

using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Net.RestApi
{
    /// <summary>
    /// Interface for Secured Rest Api Command Handler.
    /// </summary>
    public interface ISecuredCommandHandler : ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// Processes the specified request.
        /// </summary>
        /// <param name="context">The HttpContext.</param>
        /// <param name="result">The parameters extracted from the uri.</param>
        /// <param name="session">The session.</param>
        void OnProcess(HttpListenerContext context, System.UriTemplateMatch result, Session session);
    }
}
