namespace Lantedor.Mobile.Net.Pap
{
    using System.Xml.Serialization;

    /// <summary>
    /// Response returned by the BlackBerry server indicating an error with a
    /// push message sent previously.
    /// </summary>
    /// <remarks>This class only displays a subset of the information sent by the
    /// PPG back to the application.</remarks>
    [XmlRoot("badmessage-response")]
    public class PapBadMessageResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PapBadMessageResponse"/> class.
        /// </summary>
        internal PapBadMessageResponse()
        {
        }

        /// <summary>
        /// Gets or sets the fragment of the message that
        /// induced an error.
        /// </summary>
        /// <value>The fragment of the message that
        /// induced an error.</value>
        [XmlAttribute("bad-message-fragment")]
        public string BadMessageFragment { get; set; }
    }
}
