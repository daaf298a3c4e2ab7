/*
 * Sends an email and returns a bool, with attachments defaulting to null; an EmailError event
 * carries error details.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IEmailService
    {
        event EventHandler<EmailErrorEventArgs> EmailError;

        Task<bool> SendEmail(string subject, string body, List<string> recipients, List<string> attachmentFiles = null);
    }
}
