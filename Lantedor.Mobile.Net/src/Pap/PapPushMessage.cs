namespace Lantedor.Mobile.Net.Pap
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the push message.
    /// </summary>
    [XmlRoot("push-message", IsNullable = true)]
    public class PapPushMessage
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushMessage"/> class.
        /// </summary>
        public PapPushMessage()
        {
            // Every message gets a fresh push-id, which a PapPushResponse carries back so it can
            // be matched.
            PushId = Guid.NewGuid();
            Addresses = new Collection<PapAddress>();
            QualityOfService = new PapQualityOfService();
            PpgNotifyRequestTo = null;
            // This default port is sent as the X-Rim-Push-Dest-Port header.
            Port = 7874;
            ContentType = "text/plain";
            MessageEncoding = Encoding.UTF8;
            // The data starts empty so MessageString and sending work before any content is set.
            MessageData = new byte[0];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushMessage"/> class.
        /// </summary>
        /// <param name="addresses">The addresses. </param>
        public PapPushMessage(params PapAddress[] addresses)
            : this(addresses.AsEnumerable())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapPushMessage"/> class.
        /// </summary>
        /// <param name="addresses">The addresses. </param>
        public PapPushMessage(IEnumerable<PapAddress> addresses)
            : this()
        {
            if (addresses == null)
            {
                throw new ArgumentNullException("addresses");
            }

            // Null items inside the sequence are added as they are and not rejected.
            foreach (var item in addresses)
            {
                Addresses.Add(item);
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a push-id.
        /// </summary>
        /// <value>The push-id.</value>
        [XmlAttribute("push-id")]
        public Guid PushId { get; set; }

        /// <summary>
        /// Gets the list of addresses.
        /// </summary>
        /// <value>The list of addresses.</value>
        [XmlElement("address")]
        public Collection<PapAddress> Addresses { get; set; }

        /// <summary>
        /// Gets or sets the quality of service.
        /// </summary>
        /// <value>The quality of service.</value>
        [XmlElement("quality-of-service", typeof(PapQualityOfService), IsNullable = true)]
        public PapQualityOfService QualityOfService { get; set; }

        /// <summary>
        /// Gets or sets the ppg notify request to attribute.
        /// </summary>
        /// <value>The ppg notify request to attribute.</value>
        [DefaultValue(null)]
        [XmlAttribute("ppg-notify-requested-to")]
        public string PpgNotifyRequestTo { get; set; }

        /// <summary>
        /// Gets or sets the port to which the message is sent.
        /// </summary>
        /// <value>The port.</value>
        [XmlIgnore]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        [XmlIgnore]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the message data.
        /// </summary>
        /// <value>The message data.</value>
        [XmlIgnore]
        public byte[] MessageData { get; set; }

        /// <summary>
        /// Gets or sets the message encoding.
        /// </summary>
        /// <value>The message encoding.</value>
        [XmlIgnore]
        public Encoding MessageEncoding { get; set; }

        /// <summary>
        /// Gets or sets the message string.
        /// </summary>
        /// <value>The message string.</value>
        [XmlIgnore]
        public string MessageString
        {
            // The text is decoded with the current MessageEncoding; changing the encoding after
            // setting the data changes what is read back.
            get
            {
                return MessageEncoding.GetString(MessageData);
            }

            set
            {
                // The bytes are encoded with the current MessageEncoding, so that must be set
                // first.
                MessageData = MessageEncoding.GetBytes(value);
            }
        }
    }
}
