namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Reflection;

    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;

    /// <summary>
    /// Class for responding to the Http request for version.
    /// </summary>
    [Command(RestApiTemplate = "ServerApiVersion")]
    internal class ServerApiVersion : ICommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private readonly ILogger m_logger = GlobalLogManager.GetClassLogger(typeof(ServerApiVersion));

        /// <summary>
        /// The API version.
        /// </summary>
        private static string s_apiVersion;

        /// <summary>
        /// This is a test hook. Nothing in this class reads or writes it.
        /// </summary>
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }

        private static void SendHttpAnswer(HttpListenerContext context)
        {
            // Use the same serializer as to serialize the request for the mobile server version.
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, true);
            // s_apiVersion is only set by Initialize. Until Initialize has run, the element is
            // written with a null value.
            Serialize(serializer);

            context.SendApiAnswer(serializer);
        }

        #region Implemented Interfaces

        #region ISubWorkflow

        /// <summary>
        /// Activate the sub-workflow.
        /// </summary>
        /// <param name="ports">
        /// The port management object.
        /// </param>
        public void Activate(IPortManager ports)
        {
        }

        /// <summary>
        /// Initialize the sub-workflow.
        /// </summary>
        /// <param name="config">
        /// The configuration settings.
        /// </param>
        /// <param name="ports">
        /// The port management object.
        /// </param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            // ToString(2) keeps only major.minor. For example, assembly version 5.3.1200.7 is
            // reported as "5.3".
            s_apiVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
        }

        #endregion

        #endregion

        #region Implemented Interfaces

        #region ICommandHandler

        /// <summary>
        /// Process the answer for a required resource (entity).
        /// </summary>
        /// <param name="context">
        /// Request context for the answer.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        public void Process(HttpListenerContext context, UriTemplateMatch result)
        {
            // The answer comes straight from the cached static value and does not depend on the
            // request path or the method.
            SendHttpAnswer(context);
        }

        #endregion

        #region Non-Public Methods

        private static void Serialize(ICustomSerializer serializer)
        {
            serializer.AddElement("apiVersion", s_apiVersion);
        }

        #endregion

        #endregion
    }
}
