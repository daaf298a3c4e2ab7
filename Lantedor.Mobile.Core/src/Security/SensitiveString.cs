using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Mobile.Core.Security
{
    /// <summary>
    /// This class handles the encryption and decryption of sensitive string. The string is stored encrypted and decrypted upon retrieval.
    /// Create instance of this class to protect in-memory element against quick memory scan.
    /// </summary>
    public class SensitiveString
    {
        /// <summary>
        /// Gets the decrypted content. The resulting string will be decrypted each time you call this getter.
        /// </summary>
        /// <exception cref="Exception">Unable to decrypt data: + inner exception.</exception>
        public string DecryptedContent
        {
            get
            {
                try
                {
                    // DecryptedContent will actually be decrypted upon this call. Dispose it immediately after use.
                    using (var aesProvider = DependencyResolver.Container.Resolve<IAesProvider>())
                    {
                        // A fresh provider is resolved and disposed on every read, so the plain
                        // text is only rebuilt when asked for.
                        return aesProvider.DecryptString(m_encryptedContent.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A failed decrypt is logged and returns an empty string, so callers cannot
                    // tell it from empty content.
                    Logger.TraceWarning("Unable to decrypt data: {0}", ex);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the encrypted content.
        /// </summary>
        public string EncryptedContent => m_encryptedContent.ToString();

        /// <summary>
        /// Initializes a new instance of the SensitiveString class for the specified string.
        /// </summary>
        /// <param name="content">Content to encrypt (need to specify that this is already content or not).</param>
        /// <param name="contentIsEncrypted">True if the content is already encrypted.</param>
        public SensitiveString(string content, bool contentIsEncrypted)
        {
            // Null is rejected, but an empty string is accepted and stored or encrypted as is.
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // Reset encrypted content
            m_encryptedContent = new System.Text.StringBuilder();

            // If encrypted use content directly
            if (contentIsEncrypted)
            {
                // Already encrypted content is stored as given, with no check that it can be
                // decrypted.
                m_encryptedContent.Append(content);
                return;
            }

            // If not already encrypted, encrypt and store it
            using (var aesProvider = DependencyResolver.Container.Resolve<IAesProvider>())
            {
                // If encryption fails the error is only logged and the buffer stays empty, so the
                // instance holds no content.
                try
                {
                    var encryptedString = aesProvider.EncryptString(content);
                    m_encryptedContent.Append(encryptedString);
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                }
            }
        }

        readonly System.Text.StringBuilder m_encryptedContent;
    }
}
