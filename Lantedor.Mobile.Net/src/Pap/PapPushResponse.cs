namespace Lantedor.Mobile.Net.Pap
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a push response from the PPG server.
    /// </summary>
    [XmlRoot("push-response")]
    public class PapPushResponse
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushResponse"/> class.
        /// </summary>
        private PapPushResponse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushResponse"/> class.
        /// </summary>
        /// <param name="pushId">The push id. </param>
        /// <param name="result">The result. </param>
        internal PapPushResponse(Guid pushId, PapPushResponseResult result)
        {
            // An empty Guid is rejected because a push response must refer to a real message.
            if (Guid.Empty.Equals(pushId))
            {
                throw new ArgumentException("pushId cannot be null or empty", "pushId");
            }

            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            PushId = pushId;
            Result = result;
        }
        #endregion

        /// <summary>
        /// Gets or sets the push id.
        /// </summary>
        /// <value>The push id.</value>
        [XmlAttribute("push-id")]
        public Guid PushId { get; set; }

        /// <summary>
        /// Gets or sets the sender address.
        /// </summary>
        /// <value>The sender address.</value>
        [XmlAttribute("sender-address")]
        [DefaultValue("")]
        public string SenderAddress { get; set; }

        /// <summary>
        /// Gets or sets the name of the sender.
        /// </summary>
        /// <value>The name of the sender.</value>
        [XmlAttribute("sender-name")]
        [DefaultValue("")]
        public string SenderName { get; set; }

        /// <summary>
        /// Gets or sets the reply time.
        /// </summary>
        /// <value>The reply time.</value>
        [XmlAttribute("reply-time")]
        [DefaultValue(null)]
        public DateTime ReplyTime { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        [XmlElement("response-result")]
        public PapPushResponseResult Result { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Throws if Result is null, which can happen after deserialising a response without a
            // result element.
            return string.Format(
                CultureInfo.InvariantCulture,
                "Push Response (id:{0}, code:{1})",
                PushId,
                Result.Code);
        }
    }
}
