using System;
using System.Runtime.Serialization;
using Lantedor.Mobile.Core.Security;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Represents a saved user credential.
    /// Used to save and restore our state.
    /// </summary>
    [DataContract]
    public class Credential
    {
        #region Members

        private PasswordString m_password;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the decrypted password.
        /// </summary>
        /// <value>The password.</value>
        public string DecryptedPassword
        {
            get
            {
                // Null until a password is set through either property or the parameterized
                // constructor.
                return m_password == null ? null : m_password.DecryptedContent;
            }

            set
            {
                // Both password properties replace the same backing value, so whichever is
                // assigned last wins.
                m_password = new PasswordString(value, false);
            }
        }

        /// <summary>
        /// Gets or sets the encrypted password.
        /// </summary>
        /// <value>The password.</value>
        [DataMember]
        public string EncryptedPassword
        {
            get
            {
                // Only this form is a DataMember, so serialization writes the encrypted password,
                // and a deserialized credential is rebuilt from it through this setter.
                return m_password == null ? null : m_password.EncryptedContent;
            }

            set
            {
                m_password = new PasswordString(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        [DataMember]
        public string Username { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        public Credential()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="isEncrypted">if set to <c>true</c> [is encrypted].</param>
        public Credential(string username, string password, bool isEncrypted)
        {
            // An empty username is rejected as well as null; the parameterless constructor has no
            // such check.
            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            Username = username;
            m_password = new PasswordString(password, isEncrypted);
        }

        #endregion
    }
}
