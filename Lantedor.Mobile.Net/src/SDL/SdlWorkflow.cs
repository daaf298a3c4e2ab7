/*
 * Keeps the most recent HTTP errors and invalid-credential reports in memory and serves them on
 * request. Initialize registers four message ports, and Activate binds them to handlers on the
 * port manager's queue. Two notification handlers append entries, dropping the oldest once 200 are
 * held, and two query handlers reply with array copies. Start and Stop do nothing, so the history
 * lasts as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Net.SDL
{
    public class SdlWorkflow : WorkflowBase
    {
        /// <summary>
        /// Serves as both the initial capacity and the upper bound of each history queue; the 201st
        /// entry pushes out the first.
        /// </summary>
        private const int Size = 200;

        #region Members

        private Queue<InvalidCredentialInfo> m_invalidCredentialEntries;
        private Queue<HttpErrorInfo> m_httpErrorEntries;

        private MessagePort<InvalidCredentialNotification> m_invalidCredentialNotificationPort = new MessagePort<InvalidCredentialNotification>();
        private MessagePort<HttpErrorNotification> m_httpErrorNotificationPort = new MessagePort<HttpErrorNotification>();
        private MessagePort<GetAllHttpErrorsCommand> m_httpErrorsQueryPort = new MessagePort<GetAllHttpErrorsCommand>();
        private MessagePort<GetAllInvalidCredentialsCommand> m_invalidCredentialsQueryPort = new MessagePort<GetAllInvalidCredentialsCommand>();
        #endregion

        #region Constructors
        public SdlWorkflow() : base("SdlWorkflow")
        {
            m_invalidCredentialEntries = new Queue<InvalidCredentialInfo>(Size);
            m_httpErrorEntries = new Queue<HttpErrorInfo>(Size);
        }
        #endregion

        #region WorkflowBase Members

        /// <summary>
        /// Adds the workflow ports to the port manager.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="ports">The ports.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Unknown")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "We can ignore it since this function only initialises buses which increases cyclomatic complexity")]
        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            ports.Add(m_invalidCredentialNotificationPort);
            ports.Add(m_httpErrorNotificationPort);
            ports.Add(m_invalidCredentialsQueryPort);
            ports.Add(m_httpErrorsQueryPort);
        }

        /// <summary>
        /// Activates the specified ports.
        /// </summary>
        /// <param name="ports">The ports.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Unknown")]
        public override void Activate(IPortManager ports)
        {
            // All four handlers are activated together in one call as exclusive handlers on the
            // shared queue.
            ports.Queue.ActivateExclusiveHandlers(
                MessageHandler.Set(m_invalidCredentialNotificationPort, OnInvalidCredential),
                MessageHandler.Set(m_httpErrorNotificationPort, OnHttpError),
                MessageHandler.Set(m_invalidCredentialsQueryPort, OnInvalidCredentialQuery),
                MessageHandler.Set(m_httpErrorsQueryPort, OnHttpErrorQuery));
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
        }
        #endregion

        private void OnHttpError(HttpErrorNotification message)
        {
            // The oldest entry is evicted before adding once Count reaches Size, so this queue
            // never holds more than 200 entries.
            if (m_httpErrorEntries.Count == Size)
            {
                m_httpErrorEntries.Dequeue();
            }
            // Timestamps use local time at the moment the notification is handled, not when the
            // error occurred.
            m_httpErrorEntries.Enqueue(new HttpErrorInfo(DateTime.Now, message.StatusCode, message.Source, message.Target));
            Logger.TraceWarning("Error {0} for {1} from source {2}", message.StatusCode, message.Target, message.Source);
        }
        
        private void OnInvalidCredential(InvalidCredentialNotification message)
        {
            if (m_invalidCredentialEntries.Count == Size)
            {
                m_invalidCredentialEntries.Dequeue();
            }
            // The target is stored as a localized display name, looked up from the resource id on
            // its enumeration attribute in the current culture at recording time.
            m_invalidCredentialEntries.Enqueue(new InvalidCredentialInfo(DateTime.Now, message.User, message.Source, StringManager.GetString(CultureInfo.CurrentCulture, message.Target.GetEnumerationAttribute().ResourceId)));
            // The format arguments are placed so that the target comes first in the message.
            Logger.TraceWarning("{1}: Invalid Credentials for user {0} from source {2}", message.User, message.Target, message.Source);
        }
        
        private void OnInvalidCredentialQuery(GetAllInvalidCredentialsCommand message)
        {
            // ToArray returns a snapshot, oldest entry first, so the caller cannot alter the
            // stored history.
            message.PostResult(m_invalidCredentialEntries.ToArray());
        }

        private void OnHttpErrorQuery(GetAllHttpErrorsCommand message)
        {
            message.PostResult(m_httpErrorEntries.ToArray());
        }
    }
}
