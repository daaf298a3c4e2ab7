using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Security;

namespace Lantedor.ScMobile.Core {
    /// <summary>
    /// The password is held as a SensitiveString. Setting either property replaces it, so the last
    /// setter called wins.
    /// </summary>
    public class CredentialModel {
        private SensitiveString m_password = null;
        /// <summary>
        /// Gets or sets the encrypted password.
        /// </summary>
        public string EncryptedPassword {
            get {
                // Returns null when no password has been set.
                return m_password?.EncryptedContent;
            }
            set {
                m_password = new SensitiveString(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password {
            get {
                return m_password?.DecryptedContent;
            }
            set {
                m_password = new SensitiveString(value, false);
            }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        public CredentialModel() {
        }
    }
}
