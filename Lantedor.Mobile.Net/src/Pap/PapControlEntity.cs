namespace Lantedor.Mobile.Net.Pap
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// A PAP ControlEntity.
    /// </summary>
    /// <remarks>
    /// This class is used internally by all XML reading/serializing
    /// operations.
    /// </remarks>
    [XmlRoot("pap")]
    public class PapControlEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PapControlEntity"/> class.
        /// </summary>
        private PapControlEntity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapControlEntity"/> class.
        /// </summary>
        /// <param name="message">Message to send.</param>
        public PapControlEntity(PapPushMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            PushMessage = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapControlEntity"/> class.
        /// </summary>
        /// <param name="response">Response received.</param>
        internal PapControlEntity(PapPushResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            PushResponse = response;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapControlEntity"/> class.
        /// </summary>
        /// <param name="response">Bad message response.</param>
        internal PapControlEntity(PapBadMessageResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            BadMessageResponse = response;
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [XmlElement("badmessage-response", typeof(PapBadMessageResponse))]
        [XmlChoiceIdentifier("EntityType")]
        [XmlElement("push-message", typeof(PapPushMessage))]
        [XmlElement("push-response", typeof(PapPushResponse))]
        public object PapInnerElement { get; set; }

        /// <summary>
        /// Gets or sets the type of the entity.
        /// </summary>
        /// <value>The type of the entity.</value>
        [XmlIgnore]
        [XmlElement(IsNullable = false)]
        public PapControlEntityType EntityType { get; set; }

        /// <summary>
        /// Gets the push message.
        /// </summary>
        /// <value>The push message.</value>
        [XmlIgnore]
        public PapPushMessage PushMessage
        {
            get
            {
                // Returns null when the inner element is of a different kind.
                return PapInnerElement as PapPushMessage;
            }

            set
            {
                // Each setter updates the element and its type together, so the choice identifier
                // always matches the element.
                PapInnerElement = value;
                EntityType = PapControlEntityType.PushMessage;
            }
        }

        /// <summary>
        /// Gets the push response.
        /// </summary>
        /// <value>The push response.</value>
        [XmlIgnore]
        public PapPushResponse PushResponse
        {
            get
            {
                return PapInnerElement as PapPushResponse;
            }

            set
            {
                PapInnerElement = value;
                EntityType = PapControlEntityType.PushResponse;
            }
        }

        /// <summary>
        /// Gets the bad message response.
        /// </summary>
        /// <value>The bad message response.</value>
        [XmlIgnore]
        public PapBadMessageResponse BadMessageResponse
        {
            get
            {
                return PapInnerElement as PapBadMessageResponse;
            }

            set
            {
                PapInnerElement = value;
                EntityType = PapControlEntityType.BadMessageResponse;
            }
        }
    }
}
