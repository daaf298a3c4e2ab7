using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Opens the platform mail composer. Failures are reported through EmailError and a false
    /// result, never thrown.
    /// </summary>
    internal class EmailService : IEmailService
    {
        public event EventHandler<EmailErrorEventArgs>? EmailError;

        /// <summary>
        /// Sends an email with the specified subject, body, recipients, and optional attachments.
        /// </summary>
        /// <param name="subject">The subject of the email.</param>
        /// <param name="body">The body of the email.</param>
        /// <param name="recipients">A list of recipients' email addresses.</param>
        /// <param name="attachmentFiles">An optional list of file paths to be attached to the email. Default is null.</param>
        /// <returns>True if the email is opened correctly; otherwise false.</returns>
        public async Task<bool> SendEmail(string subject, string body, List<string> recipients, List<string>? attachmentFiles = null)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients,
                };

                // Each entry is treated as a file path. A null list adds no attachments.
                if (attachmentFiles != null)
                {
                    foreach (var file in attachmentFiles)
                    {
                        message.Attachments.Add(new EmailAttachment(file));
                    }
                }

                await Email.ComposeAsync(message);
                // True means the composer opened, not that the mail was sent.
                return true;
            }
            catch (FeatureNotSupportedException ex)
            {
                OnEmailError(new EmailErrorEventArgs(EmailErrorType.FeatureNotSupported, ex));
                return false;
            }
            catch (Exception ex)
            {
                OnEmailError(new EmailErrorEventArgs(EmailErrorType.Unknown, ex));
                return false;
            }
        }

        private void OnEmailError(EmailErrorEventArgs e)
        {
            this.EmailError?.Invoke(this, e);
        }
    }

    public class EmailErrorEventArgs : EventArgs
    {
        public EmailErrorType Error { get; }
        public Exception Exception { get; }

        public EmailErrorEventArgs(EmailErrorType error, Exception exception)
        {
            Error = error;
            Exception = exception;
        }
    }
}
