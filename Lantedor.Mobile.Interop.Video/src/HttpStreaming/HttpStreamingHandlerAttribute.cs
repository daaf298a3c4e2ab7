using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    ///<summary>
    /// Class attribute to identify implementations of the <see cref="IWebStreamingHandler" /> or <see cref="IStreamingHandler" /> interfaces.
    ///</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HttpStreamingHandlerAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the pattern of the URI to handle in the form of a valid URI template.
        /// Mandatory field
        /// </summary>
        /// <example>Mir/Players/{playerId}</example>
        public string RequestTemplate { get; set; }
    }
}
