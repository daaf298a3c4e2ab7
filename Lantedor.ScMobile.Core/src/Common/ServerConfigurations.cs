/*
 * Keeps a serializable list of server configurations and the address of the last logon, matching
 * addresses without regard to case. AddOrUpdateConfiguration replaces an entry by address through
 * RemoveConfiguration. LastConfiguration maps LastLogon back to an entry in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Saved server configurations
    /// </summary>
    [DataContract]
    public class ServerConfigurations
    {
        #region Constants

        public const string StoreKey = "ServerConfigurations";


        #endregion

        #region Public

        [DataMember]
        public List<Configuration> Configurations { get; set; }

        public Configuration LastConfiguration 
        { 
            // Returns null when no entry's address matches, including when LastLogon is empty and
            // no entry has an empty address.
            get { return this.Configurations.FirstOrDefault(x=> x.Address.Equals(LastLogon, StringComparison.OrdinalIgnoreCase)); }
        }

        private string m_lastLogon;

        [DataMember]
        public string LastLogon
        {
            get { return this.m_lastLogon; }
            set { this.m_lastLogon = value; }
        }

        public ServerConfigurations()
        {
            this.Configurations = new List<Configuration>();
            this.LastLogon = string.Empty;
        }

        public void AddOrUpdateConfiguration(Configuration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // LastLogon is saved first because RemoveConfiguration clears it when the replaced
            // address equals it. Restoring it keeps the last logon pointing at the updated entry,
            // which is appended at the end of the list.
            string lastLogon = this.LastLogon;
            this.RemoveConfiguration(config.Address);
            this.Configurations.Add(config);
            this.LastLogon = lastLogon;
        }

        /// <summary>
        /// Remove server configuration associated with the address
        /// </summary>
        /// <param name="address">Server address</param>
        /// <returns>ConfigurationID for this address or empty Guid if there's no match</returns>
        public Guid RemoveConfiguration(string address)
        {
            Configuration toDelete = this.Configurations.FirstOrDefault(x => x.Address.Equals(address, StringComparison.OrdinalIgnoreCase));
            if (toDelete != null)
            {
                this.Configurations.Remove(toDelete);

                // Clearing here stops LastLogon from naming an address that is no longer in the
                // list.
                if (this.LastLogon.Equals(address, StringComparison.OrdinalIgnoreCase))
                {
                    this.LastLogon = string.Empty;
                }

                return toDelete.ConfigId;
            }

            return Guid.Empty;
        }
        #endregion
    }
}
