/*
 * Keeps a list of server configurations, matched by address without regard to case, together with
 * the address of the last logon. AddOrUpdateConfiguration removes any entry with the same address
 * before adding, so these methods never leave two entries with one address. It also restores
 * LastLogon, because removal clears it when the addresses match. LastConfiguration looks up the
 * entry whose address equals LastLogon, and Clone rebuilds a copy entry by entry through the same
 * add path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Server configurations model.
    /// </summary>
    public class ServerConfigurationsModel
    {
        #region Private Members

        private List<ServerConfigurationModel> m_listServerConfigurations = new List<ServerConfigurationModel>();

        #endregion

        #region Public Properties
        /// <summary>
        /// List of server configurations.
        /// </summary>
        public IEnumerable<ServerConfigurationModel> Configurations
        {
            get
            {
                return m_listServerConfigurations;
            }
            set
            {
                // A null or any non-List value throws; an accepted list is kept by reference, so
                // later changes made through the caller's list show up here.
                if (!(value is List<ServerConfigurationModel>))
                {
                    throw new ArgumentException("Invalid type");
                }
                else
                {
                    m_listServerConfigurations = value as List<ServerConfigurationModel>;
                }
            }
        }

        /// <summary>
        /// Get the last configuration used to login (based on server address).
        /// </summary>
        public ServerConfigurationModel LastConfiguration
        {
            get
            {
                // Gives null when no address matches, for instance while LastLogon still holds the
                // empty string set by the constructor.
                return Configurations.FirstOrDefault(x => x.Address.Equals(LastLogon, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Last login information (server address).
        /// </summary>
        public string LastLogon
        {
            get;
            set;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerConfigurationsModel()
        {
            LastLogon = string.Empty;
        }

        /// <summary>
        /// Add/update a configuration.
        /// </summary>
        /// <param name="config"></param>
        public void AddOrUpdateConfiguration(ServerConfigurationModel config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            // Saved because RemoveConfiguration clears LastLogon when it equals config.Address;
            // restoring it keeps the last logon pointing at the replaced server.
            var lastLogon = LastLogon;
            RemoveConfiguration(config.Address);
            m_listServerConfigurations.Add(config);
            LastLogon = lastLogon;
        }

        public ServerConfigurationsModel Clone()
        {
            var clonedModel = new ServerConfigurationsModel();
            foreach (var serverConfiguration in m_listServerConfigurations)
            {
                clonedModel.AddOrUpdateConfiguration(serverConfiguration.Clone());
            }
            // Copied after the loop, because the adds only save and restore the clone's empty
            // LastLogon.
            clonedModel.LastLogon = LastLogon;
            return clonedModel;
        }

        /// <summary>
        /// Removes a server configuration identified by its server address.
        /// </summary>
        /// <param name="address">Address of the server.</param>
        /// <returns>The Guid of the removed server configuration.</returns>
        public Guid RemoveConfiguration(string address)
        {
            ServerConfigurationModel serverToRemove = Configurations.FirstOrDefault(x => x.Address.Equals(address, StringComparison.OrdinalIgnoreCase));
            if (serverToRemove != null)
            {
                m_listServerConfigurations.Remove(serverToRemove);

                // Removing "Srv1" while LastLogon is "srv1" empties LastLogon, since the
                // comparison ignores case.
                if (LastLogon.Equals(address, StringComparison.OrdinalIgnoreCase))
                {
                    LastLogon = string.Empty;
                }

                return serverToRemove.ConfigId;
            }
            // Guid.Empty tells the caller that no configuration had this address.
            return Guid.Empty;
        }

        #endregion
    }
}
