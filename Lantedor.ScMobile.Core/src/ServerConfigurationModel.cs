using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ScMobile.Core {
    /// <summary>
    /// Holds one server's address and the credentials saved for it, one credential per username.
    /// </summary>
    public class ServerConfigurationModel {
        /// <summary>
        /// Gets or sets the credentials stored in this configuration.
        /// </summary>
        public IEnumerable<CredentialModel> Credentials {
            get {
                return m_listCredentials;
            }
            set {
                // Only List<CredentialModel> is accepted, because the add and remove methods use
                // List operations on the backing field. Any other sequence throws.
                if (!(value is List<CredentialModel>)) {
                    throw new ArgumentException("Invalid type");
                }

                m_listCredentials = value as List<CredentialModel>;
            }
        }

        /// <summary>
        /// The last credential used if <see cref="LastUser" /> is not empty.
        /// </summary>
        public CredentialModel LastCredential {
            get {
                // The username match here ignores case, as does the credential removal in
                // RemoveCredential.
                return Credentials.FirstOrDefault(x => x.Username.Equals(LastUser, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Gets or sets the Https mode.
        /// </summary>
        public bool Https { get; set; }

        /// <summary>
        /// Gets or sets the server address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the friendly name of the address of this configuration.
        /// </summary>
        public string AddressFriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the Last used username for this configuration.
        /// </summary>
        public string LastUser { get; set; }

        /// <summary>
        /// The configuration ID
        /// </summary>
        public Guid ConfigId { get; set; }

        public ServerConfigurationModel() {
            LastUser = string.Empty;
            ConfigId = Guid.Empty;
        }

        public ServerConfigurationModel(string address, bool https) : this() {
            if (string.IsNullOrEmpty(address)) {
                throw new ArgumentNullException(nameof(address));
            }

            Address = address;
            Https = https;
            // Each new configuration gets a fresh id. The parameterless constructor leaves it
            // empty.
            ConfigId = Guid.NewGuid();
            AddressFriendlyName = address;
        }

        private List<CredentialModel> m_listCredentials = new List<CredentialModel>();

        public ServerConfigurationModel Clone() {
            var clone = new ServerConfigurationModel {
                Address = Address,
                AddressFriendlyName = AddressFriendlyName,
                ConfigId = ConfigId,
                Https = Https
            };

            foreach (var credential in m_listCredentials) {
                // Credentials are copied into new objects through the encrypted form, so the clone
                // does not share password state with the original.
                clone.AddCredential(new CredentialModel { Username = credential.Username, EncryptedPassword = credential.EncryptedPassword });
            }

            // LastUser is set after the credentials are added because AddCredential calls
            // RemoveCredential, which can clear LastUser.
            clone.LastUser = LastUser;
            return clone;
        }

        /// <summary>
        /// Adding a username that already exists replaces the old credential. Because of the
        /// removal, LastUser is cleared if it matches.
        /// </summary>
        public void AddCredential(CredentialModel credential) {
            RemoveCredential(credential.Username);
            m_listCredentials.Add(credential);
        }

        public void RemoveCredential(string username) {
            m_listCredentials.RemoveAll(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));

            // LastUser is cleared whenever it matches the username,
            // even if no credential was stored for it.
            if (LastUser == username) {
                LastUser = string.Empty;
            }
        }

        /// <summary>
        /// LastUser is left unchanged, so LastCredential returns null until a matching credential
        /// is added again.
        /// </summary>
        public void ClearCredentials() {
            m_listCredentials.Clear();
        }
    }
}
