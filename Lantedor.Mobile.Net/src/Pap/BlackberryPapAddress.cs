namespace Lantedor.Mobile.Net.Pap
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;

    /// <summary>
    /// An address targeting a BlackBerry device.
    /// </summary>
    [XmlRoot("address")]
    public class BlackberryPapAddress : PapAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlackberryPapAddress"/> class.
        /// </summary>
        private BlackberryPapAddress()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlackberryPapAddress"/> class.
        /// </summary>
        /// <param name="destination">The destination. </param>
        /// <param name="port">The port. </param>
        public BlackberryPapAddress(string destination, int port)
        {
            // Both setters validate, so an invalid argument throws from the constructor.
            Destination = destination;
            Port = port;
        }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>The destination.</value>
        [XmlIgnore]
        public string Destination
        {
            get
            {
                return m_destination;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value", "Value cannot be null or empty");
                }
                m_destination = value;
            }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [XmlIgnore]
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                // The check covers the range from IPEndPoint.MinPort to IPEndPoint.MaxPort
                // inclusive.
                if (value < IPEndPoint.MinPort || value > IPEndPoint.MaxPort)
                {
                    throw new ArgumentException("Port must be in the valid port range (0-65535)");
                }
                m_port = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of this address.
        /// </summary>
        /// <value>The value of the address.</value>
        /// <remarks>Overrides the value set in the <see cref="PapAddress"/> class
        /// to produce a specific format adapted to RIM.</remarks>
        [XmlAttribute("address-value")]
        public override string AddressValue
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    @"WAPPUSH={0}%3A{1}/TYPE=USER@rim.net",
                    Destination.Replace("@", "%40"),
                    Port);
            }

            set
            {
                // This parses the getter's format back into its parts, so deserialising restores
                // Destination and Port. The dot in rim.net is unescaped and matches any character.
                var regex = new Regex(@"^WAPPUSH=(?<destination>.+)%3A(?<port>[0-9]+)/TYPE=USER@rim.net$");
                var m = regex.Match(value);
                if (!m.Success)
                {
                    throw new ArgumentException("Invalid AddressValue for BlackberryPapAddress");
                }
                Destination = m.Groups["destination"].Value.Replace("%40", "@");
                // A digit string too long for an int makes the conversion throw OverflowException.
                Port = Convert.ToInt32(m.Groups["port"].Value, CultureInfo.InvariantCulture);
            }
        }

        #region Fields
        private int m_port;
        private string m_destination;
        #endregion
    }
}
