using System;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// Kept serializable together with the protected (SerializationInfo, StreamingContext)
    /// constructor, which is called to rebuild the exception on deserialization. Removing that
    /// constructor makes deserialization fail. The class adds no fields, so the base stores all the
    /// data; any new field must also be written in GetObjectData and read back there.
    /// </summary>
    [Serializable]
    public class HttpServerException : Exception
    {
        /// <summary>
        /// Constructor for the exception. Jump directly to the Exception contructor.
        /// </summary>
        public HttpServerException()
        {
        }

        /// <summary>
        /// Constructor for the exception. Jump directly to the Exception contructor.
        /// </summary>
        /// <param name="message"> The message</param>
        public HttpServerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor for the exception. Jump directly to the Exception contructor.
        /// </summary>
        /// <param name="message">the message</param>
        /// <param name="inner">the Exception linked to this one</param>
        public HttpServerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor for the exception. Jump directly to the Exception contructor.
        /// </summary>
        /// <param name="info">Serialized objects used to encapsulate data of the exception.</param>
        /// <param name="context">Serialized context used for the serialization of the data in the info class.</param>
        protected HttpServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
