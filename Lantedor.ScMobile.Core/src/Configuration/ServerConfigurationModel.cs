using System;

namespace Lantedor.ScMobile.Core.Configuration
{
    /// <summary>
    /// Server configuration
    /// </summary>
    public class ServerConfigurationModel
    {
        #region data members

        /// <summary>
        /// The fields are plain storage. Setters accept any value, including null titles or
        /// addresses and out-of-range ports, with no validation or change notification.
        /// </summary>
        private string m_title;

        private string m_address;

        /// <summary>
        /// Stays zero until set, since no default port is assigned.
        /// </summary>
        private int m_port;

        /// <summary>
        /// Used to identify the configuration.
        /// </summary>
        public Guid ServerConfigurationId { get; set; }

        /// <summary>
        /// The friendly name of the configuration
        /// </summary>
        public string Title
        {
            get { return this.m_title; }
            set
            {
                this.m_title = value;
            }
        }

        /// <summary>
        /// The server address
        /// </summary>
        public string Address
        {
            get { return this.m_address; }
            set
            {
                this.m_address = value;
            }
        }

        /// <summary>
        /// The server port
        /// </summary>
        public int Port
        {
            get { return this.m_port; }
            set
            {
                this.m_port = value;
            }
        }
        #endregion
    }
}
