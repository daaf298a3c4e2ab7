using System.Net;

using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;

namespace Lantedor.Mobile.Net.RestApi
{
    /// <summary>
    /// Interface for Rest Api Command Handler.
    /// </summary>
    public interface ICommandHandler : ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// Processes the specified request.
        /// </summary>
        /// <param name="context">The HttpContext.</param>
        /// <param name="result">The parameters extracted from the uri.</param>
        void Process(HttpListenerContext context, System.UriTemplateMatch result);
    }

    /// <summary>
    /// Interface definition for a custom serializer.
    /// </summary>
    public interface ICustomSerializer
    {
        /// <summary>
        /// Gets the serialization Content type.
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// Begins a new array node.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        void BeginArrayNode(string nodeName);

        /// <summary>
        /// Begins a new node.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        void BeginNode(string nodeName);

        /// <summary>
        /// Adds a new attribute to the current node.
        /// </summary>
        /// <param name="key">Name of the attribute.</param>
        /// <param name="value">Value of the attribute.</param>
        void AddAttribute(string key, object value);

        /// <summary>
        /// Add a new element to the current node.
        /// </summary>
        /// <param name="key">Name of the element.</param>
        /// <param name="value">Value of the element.</param>
        void AddElement(string key, object value);

        /// <summary>
        /// Ends an array node.
        /// </summary>
        void EndArrayNode();

        /// <summary>
        /// Ends a node.
        /// </summary>
        void EndNode();

        /// <summary>
        /// Returns a string format of the serialized data.
        /// </summary>
        /// <returns></returns>
        string ToString();
    }
}
