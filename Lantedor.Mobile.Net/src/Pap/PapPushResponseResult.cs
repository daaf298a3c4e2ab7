namespace Lantedor.Mobile.Net.Pap
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Wraps the result of a push request.
    /// </summary>
    [XmlRoot("response-result")]
    public class PapPushResponseResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushResponseResult"/> class.
        /// </summary>
        private PapPushResponseResult()
        {
            // An empty description matches the DefaultValue, so it is left out of the XML.
            Description = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushResponseResult"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        internal PapPushResponseResult(int code)
            : this()
        {
            Code = code;
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        [XmlAttribute("code")]
        public int Code { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlAttribute("desc")]
        [DefaultValue("")]
        public string Description { get; set; }
    }
}
