/*
 * Answers the REST template Test with a small HTML page naming this machine, so a client can check
 * that the main port responds. Initialize and Activate need no setup; Process fills in the DNS
 * host name and sends the page through HtmlSerializer.
 */
using System;
using System.Net;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;

namespace Lantedor.Mobile.Net.RestApi
{
    [CommandAttribute(RestApiTemplate = "Test", ContentTypes = new[] { "text/html" })]
    internal class LinkTest : ICommandHandler
    {
        internal const String HtmlAnswer = "<html><body>Lantedor Mobile Services running on {0}:<p>Main Port Reachable...</p></body></html>";

        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
        }

        public void Activate(IPortManager ports)
        {
        }

        public void Process(HttpListenerContext context, UriTemplateMatch result)
        {
            string answer = string.Format(CultureInfo.InvariantCulture, HtmlAnswer, Dns.GetHostName());
            context.SendApiAnswer(new HtmlSerializer(answer));
        }

    }
}
