/*
 * Answers requests matched by the "test" template with a small HTML page naming the host, so a
 * client can see that the streaming port answers. It needs no session and keeps no state, and its
 * Initialize and Activate do nothing.
 */
using System;
using System.Globalization;
using System.Net;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Net.RestApi;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{    
    /// <summary>
    /// Test that Gwsv is reachable. If this request completes, developper knows that the
    /// streaming port is reachable.
    /// </summary>
    [HttpStreamingHandler(RequestTemplate = "test")]
    public class LinkTest : IStreamingHandler
    {
        /// <summary>
        /// The {0} placeholder is filled with the local host name in OnProcess.
        /// </summary>
        internal const string HtmlAnswer = "<html><body>Lantedor Mobile Services running on {0}:<p>Streaming Port Reachable...</p></body></html>";

        public void Initialize(HttpStreamingConfiguration config, IPortManager ports)
        {
        }
        
        public void Activate(IPortManager ports)
        {
        }

        /// <summary>
        /// False, so this handler reports that it can answer without a session.
        /// </summary>
        public bool SessionRequired
        {
            get
            {
                return false;
            }
        }

        public void OnProcess(HttpContext context, UriTemplateMatch result, SessionInfo sessionInfo)
        {
            // A host named "srv01" yields "...running on srv01:<p>Streaming Port...".
            // InvariantCulture keeps the formatting independent of the server locale.
            string answerHtml = String.Format(CultureInfo.InvariantCulture, HtmlAnswer, Dns.GetHostName());
            context.SendApiAnswer(new HtmlSerializer(answerHtml));
        }
   
    }
}
