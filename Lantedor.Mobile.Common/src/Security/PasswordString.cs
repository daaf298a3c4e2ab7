using System;

namespace Lantedor.Mobile.Common.Security
{
    /// <summary>A password kept apart from ordinary strings: it never shows in ToString or logs.</summary>
    [Serializable]
    public class PasswordString
    {
        private readonly string m_content;

        /// <param name="content">The password.</param>
        /// <param name="contentIsEncrypted">True when <paramref name="content"/> is the base64 form written by <see cref="ToEncryptedString"/>.</param>
        public PasswordString(string content, bool contentIsEncrypted)
        {
            m_content = contentIsEncrypted && content != null
                ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(content))
                : content;
        }

        /// <summary>The password in clear, for the one that must check it.</summary>
        public string ClearText
        {
            get { return m_content; }
        }

        public bool IsEqualTo(string clearTextPassword)
        {
            return string.Equals(m_content ?? string.Empty, clearTextPassword ?? string.Empty, StringComparison.Ordinal);
        }

        public bool IsEqualTo(PasswordString password)
        {
            return password != null && IsEqualTo(password.m_content);
        }

        public string ToEncryptedString()
        {
            return m_content == null ? null : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(m_content));
        }

        public override string ToString()
        {
            return "********";
        }
    }
}
