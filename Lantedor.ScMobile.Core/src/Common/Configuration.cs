using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Represents a saved server address with its saved credentials.
    /// </summary>
    [DataContract]
    public class Configuration
    {
        /// <summary>
        /// The server address.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Friendly name of the address
        /// </summary>
        [DataMember]
        public string AddressFriendlyName { get; set; }

        /// <summary>
        /// Id 
        /// </summary>
        [DataMember]
        public Guid ConfigId { get; set; }

        /// <summary>
        /// Saved credentials for this location.
        /// </summary>
        [DataMember]
        public List<Credential> Credentials { get; set; }

        /// <summary>
        /// True if address uses /https
        /// </summary>
        [DataMember]
        public bool Https { get; set; }

        /// <summary>
        /// Return null if there is no default
        /// </summary>
        public Credential LastCredential { get { return Credentials.FirstOrDefault(x => x.Username.Equals(LastUser, StringComparison.OrdinalIgnoreCase)); } }

        /// <summary>
        /// Last username, used to quickly select last user used.
        /// </summary>
        [DataMember]
        public string LastUser { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        public Configuration()
        {
            // DataContractSerializer does not run this constructor, so a deserialized
            // configuration has only the Credentials list and LastUser that the data carries.
            Credentials = new List<Credential>();
            LastUser = string.Empty;
            ConfigId = Guid.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="https">if set to <c>true</c> [https].</param>
        public Configuration(string address, bool https)
            : this()
        {
            // An empty address is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(address))
                throw new ArgumentNullException("address");

            Address = address;
            Https = https;
            // Each call gets a fresh ConfigId, and the friendly name starts out equal to the
            // address.
            ConfigId = Guid.NewGuid();
            AddressFriendlyName = address;
        }

        /// <summary>
        /// Adds the credential.
        /// </summary>
        /// <param name="credential">The credential.</param>
        public void AddCredential(Credential credential)
        {
            // Removing first keeps at most one credential per username. Because this goes through
            // RemoveCredential, adding a credential for the current LastUser also clears LastUser.
            RemoveCredential(credential.Username);
            Credentials.Add(credential);
        }

        /// <summary>
        /// Removes the credential.
        /// </summary>
        /// <param name="username">The username.</param>
        public void RemoveCredential(string username)
        {
            // The username match ignores case, as LastCredential does.
            Credentials.RemoveAll(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            if (LastUser == username)
                LastUser = string.Empty;
        }
    }
}
