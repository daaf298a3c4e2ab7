/*
 * Sends a push message to a gateway as one multipart/related HTTP POST. The first part is the
 * message wrapped in a PapControlEntity and serialized as XML with a PAP doctype; the second part
 * is the message's raw bytes. The gateway's reply body is deserialized back into a
 * PapControlEntity, whose inner element is whichever entity the reply contained. The instance owns
 * a logger that is created in the constructor and released by Dispose.
 */
namespace Lantedor.Mobile.Net.Pap
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Lantedor.Diagnostics.Logging;

    /// <summary>
    /// Sends WAP push messages to registered users.
    /// </summary>
    public class PapPushServer : IDisposable
    {
        #region Constants and Fields
        /// <summary>
        /// Used both inside the body and in the request's Content-Type header, so the two stay in
        /// step only through this single constant.
        /// </summary>
        private const string Boundary = "OfDJwwYmBxdzItfR";
        private const string PapDoctypePublicId = "-//WAPFORUM//DTD PAP 2.0//EN";
        private ILogger m_logger;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushServer"/> class.
        /// </summary>
        /// <param name="pushServerUri">The push server URI.</param>
        public PapPushServer(string pushServerUri)
            : this(new Uri(pushServerUri))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushServer"/> class.
        /// </summary>
        /// <param name="pushServerUri">The push server URI.</param>
        public PapPushServer(Uri pushServerUri)
        {
            // Checked before the logger is created, so a null URI throws without allocating
            // anything.
            if (pushServerUri == null)
            {
                throw new ArgumentNullException("pushServerUri");
            }
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
            PushGatewayUri = pushServerUri;
        }
        #endregion

        /// <summary>
        /// Gets the PPG URI.
        /// </summary>
        /// <value>The PPG URI.</value>
        public Uri PushGatewayUri { get; set; }

        #region Public Methods
        /// <summary>
        /// Sends a push message to a recipient.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A PAP control entity response.</returns>
        public PapControlEntity SendMessage(PapPushMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            var xmlDoc = BuildXmlControlEntity(message);

            // Build the whole data: XML + push message
            byte[] content;
            using (var stream = new MemoryStream())
            {
                // AutoFlush pushes each text write into the MemoryStream at once, so the text
                // stays in order with the bytes the BinaryWriter appends. Without it, the buffered
                // headers and XML would land after the message data. UTF8Encoding(false) keeps a
                // byte-order mark off the start of the body.
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                // Only Write(byte[]) is used, and it copies raw bytes with no length prefix, so
                // the encoding given here never takes effect.
                var binaryWriter = new BinaryWriter(stream, Encoding.UTF8);

                // Write start boundary
                writer.Write("--{0}\r\nContent-Type: application/xml; charset=UTF-8\r\n\r\n", Boundary);
                // Write XML
                xmlDoc.Save(writer);
                // Write the push message part
                writer.Write("\r\n\r\n--{0}\r\nContent-Type: {1}\r\n\r\n", Boundary, message.ContentType);
                // The bytes go out as stored. MessageEncoding only mattered when MessageString
                // produced them.
                binaryWriter.Write(message.MessageData);
                // Write end boundary
                writer.Write("\r\n--{0}--", Boundary);
                // ToArray copies the whole buffer no matter where the stream position is.
                content = stream.ToArray();
            }
            // The whole body is decoded as UTF-8 just for the log, so non-text message data shows
            // up garbled there.
            m_logger.TraceDebug("Payload ({0} bytes): {1}", content.Length, System.Text.Encoding.UTF8.GetString(content));

            // Build HTTP message
            var request = (HttpWebRequest)WebRequest.Create(PushGatewayUri);
            // Send HTTP POST requests
            request.Method = "POST";
            // Set content type to multipart/related
            request.ContentType = string.Format(
                CultureInfo.InvariantCulture,
                @"multipart/related; type=""application/xml""; boundary={0}",
                Boundary);
            // Set PAP headers
            request.Headers.Add("X-Wap-Application-Id", "/");
            // The port is sent as a decimal header; with the message defaults it is "7874".
            request.Headers.Add("X-Rim-Push-Dest-Port", message.Port.ToString(CultureInfo.InvariantCulture));
            // Must be set before GetRequestStream and must equal the number of bytes written
            // below.
            request.ContentLength = content.Length;

            // Send the request.
            var requestStream = request.GetRequestStream();
            requestStream.Write(content, 0, content.Length);
            requestStream.Close();
            // Blocks until the gateway answers, and web errors propagate to the caller.
            return DoGetResponse(request);
        }
        #endregion

        #region Methods
        private static PapControlEntity DoGetResponse(HttpWebRequest request)
        {
            var xmlSerializer = new XmlSerializer(typeof(PapControlEntity));
            // The DTD in the reply is skipped and no external resolver is used, so no referenced
            // document is fetched while parsing.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            PapControlEntity controlEntity;
            using (var response = request.GetResponse())
            using (var reader = XmlReader.Create(response.GetResponseStream(), readerSettings))
            {
                // XmlSerializer throws if the root is not "pap". The choice attributes then pick
                // the inner type from the child element's name.
                controlEntity = xmlSerializer.Deserialize(reader) as PapControlEntity;
            }
            return controlEntity;
        }

        private static XDocument BuildXmlControlEntity(PapPushMessage message)
        {
            var xmlDeclaration = new XDeclaration("1.0", "utf-8", "no");
            // The fourth argument is the internal subset, which carries the PAP version processing
            // instruction inside the doctype.
            var docType = new XDocumentType(
                "pap",
                PapDoctypePublicId,
                "http://www.wapforum.org/DTD/pap_2.0.dtd",
                "<?wap-pap-ver supported-versions=\"2.0,1.*\"?>");
            var xmlDoc = new XDocument(xmlDeclaration, docType);
            using (var writer = xmlDoc.CreateWriter())
            {
                var xsns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // xsi and xsd declarations to the root.
                xsns.Add(string.Empty, string.Empty);
                var controlEntity = new PapControlEntity(message);
                var xmlSerializer = new XmlSerializer(typeof(PapControlEntity));
                xmlSerializer.Serialize(writer, controlEntity, xsns);
            }
            return xmlDoc;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes the logger.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed state is held, so nothing runs when disposing is false. Nulling the logger
        /// makes a second Dispose do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_logger != null)
                {
                    m_logger.Dispose();
                    m_logger = null;
                }
            }
        }
        #endregion
    }
}
