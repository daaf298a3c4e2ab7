/*
 * Two handler contracts with the same members: Initialize with configuration and ports, Activate,
 * SessionRequired, and OnProcess, which receives a context, a UriTemplateMatch and session info.
 * IStreamingHandler takes an HttpContext, while IWebStreamingHandler takes an HttpListenerContext
 * and also receives a server id and web client configuration.
 */
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using System.Net;
using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public interface IStreamingHandler
    {
        void Initialize(HttpStreamingConfiguration config, IPortManager ports);
        void Activate(IPortManager ports);
        Boolean SessionRequired { get; }
        void OnProcess(HttpContext context, UriTemplateMatch result, SessionInfo sessionInfo);
    }

    public interface IWebStreamingHandler
    {
        void Initialize(String serverId, WebClientConfiguration config, HttpStreamingConfiguration httpStreamingConfig, IPortManager ports);
        void Activate(IPortManager ports);
        Boolean SessionRequired { get; }
        void OnProcess(HttpListenerContext context, UriTemplateMatch result, SessionInfo sessionInfo);
    }
}
