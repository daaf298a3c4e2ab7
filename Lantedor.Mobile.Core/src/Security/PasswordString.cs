using System;

namespace Lantedor.Mobile.Core.Security
{
    /// <summary>
    ///   Class containing a password.
    /// </summary>
    public class PasswordString : SensitiveString
    {
        /// <summary>
        ///   Practical constructor
        /// </summary>
        /// <param name="content"> String viable of being encrypted if <paramref name="contentIsEncrypted" /> is false </param>
        /// <param name="contentIsEncrypted"> Whether <paramref name="content" /> is encrypted or not </param>
        public PasswordString(String content, Boolean contentIsEncrypted) : base(content, contentIsEncrypted)
        {
        }

        /// <inheritdoc />
        public Boolean IsEqualTo(SensitiveString password)
        {
            // Matches only when both encrypted forms are identical, compared ordinally
            // (case-sensitive, culture-free). A null password throws NullReferenceException.
            return String.Compare(EncryptedContent, password.EncryptedContent, StringComparison.Ordinal) == 0;  
        }

        /// <inheritdoc />
        public Boolean IsEqualTo(String clearTextPassword)
        {
            // Decrypts and compares ordinally. String.Compare treats two nulls as equal, so a null
            // argument matches only null decrypted content.
            return String.Compare(DecryptedContent, clearTextPassword, StringComparison.Ordinal) == 0;  
        }
    }
}
