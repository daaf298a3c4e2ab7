using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// Attribute used by WebHttpStreamingServer to map
    /// url templates with Interop.Video objects to dispatch
    /// http requests
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WebHttpStreamingHandlerAttribute : Attribute
    {
        /// <summary>
        /// Only applies to classes, and each class takes a single template because AllowMultiple is
        /// left at its default.
        /// </summary>
        public string RequestTemplate { get; set; }
    }
}
