/*
 * Attribute for a class that sets its REST API template and the content types it accepts, by
 * default SerializationActivator's accepted list.
 */
using System;

namespace Lantedor.Mobile.Net.RestApi
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandAttribute : Attribute
    {
        /// <summary>
        /// The REST API template.
        /// </summary>
        public string RestApiTemplate { get; set; }

        /// <summary>
        /// Holds the SerializationActivator.AcceptedContentTypes value unless ContentTypes is
        /// assigned.
        /// </summary>
        private string[] m_contentType = SerializationActivator.AcceptedContentTypes;
        public string[] ContentTypes { get { return m_contentType; } set { m_contentType = value; } }
    }
}
