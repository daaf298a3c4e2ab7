namespace Lantedor.Mobile.Net.Pap
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// An address that point to the destination of a push message.
    /// </summary>
    [XmlRoot("address")]
    [XmlInclude(typeof(BlackberryPapAddress))]
    public class PapAddress
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PapAddress"/> class.
        /// </summary>
        protected PapAddress()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PapAddress"/> class.
        /// </summary>
        /// <param name="addressValue">The address value.</param>
        public PapAddress(string addressValue)
        {
            // Empty strings are rejected as well as null, although both raise
            // ArgumentNullException.
            if (string.IsNullOrEmpty(addressValue))
            {
                throw new ArgumentNullException("addressValue");
            }

            m_addressValue = addressValue;
        }
        #endregion

        /// <summary>
        /// Gets or sets the value of this address.
        /// </summary>
        /// <value>The value of this address.</value>
        [XmlAttribute("address-value")]
        public virtual string AddressValue
        {
            get
            {
                return m_addressValue;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value", "AddressValue cannot be null or empty");
                }
                m_addressValue = value;
            }
        }

        #region Fields
        /// <summary>
        /// This holds the value only for the base class; BlackberryPapAddress overrides the
        /// property and never uses it.
        /// </summary>
        private string m_addressValue;
        #endregion
    }
}
