using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.ScMobile.Core.Common;

using Lantedor.Mobile.Core.Data;


namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    public class LoginViewModel : SollarelViewModelBase
    {
        /// <summary>
        /// Dev mode changed event arguments.
        /// </summary>
        public class DevModeChangedArgs : EventArgs
        {
            /// <summary>
            /// Gets the new dev mode.
            /// </summary>
            public bool NewDevMode { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="newDevMode">The new dev mode.</param>
            public DevModeChangedArgs(bool newDevMode)
            {
                NewDevMode = newDevMode;
            }
        }


        /// <summary>
        /// Event fired when the debug mode setting is changed. We need to notify the login page if this event is
        /// raised because it can't refresh itself to update the dev mode buttons.
        /// </summary>
        public event EventHandler<DevModeChangedArgs> DevModeChanged;

        private readonly object m_lock = new object();

        // Mutable
        private CancellationTokenSource m_loginCts;

        // Persistance change subscription - Necessary to receive the settings changes
        private MessageBusHandler<PersistentDataChangedMessage<SollarelSettings>> m_persistenceChangedSubscriptionHandler;
        /// <summary>
        /// Null until first read, so settings are loaded lazily from the store the first time
        /// IsDevMode is read.
        /// </summary>
        private SollarelSettings m_settings = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoginViewModel()
        {
            var messageBus = PersistentStore.MessageBus;
            if (messageBus != null)
            {
                // Subscribing keeps this instance in sync when settings are saved elsewhere;
                // without a message bus, dev-mode changes from other places are never seen.
                m_persistenceChangedSubscriptionHandler = new MessageBusHandler<PersistentDataChangedMessage<SollarelSettings>>(OnPersistenceChanged);
                messageBus.Subscribe(m_persistenceChangedSubscriptionHandler);
            }
        }

        /// <summary>
        /// Gets or sets whether or not we're in development mode.
        /// </summary>
        public bool IsDevMode
        {
            get
            {
                lock (m_lock)
                {
                    // Load may return whatever the store holds for the key; the getter assumes it
                    // returns a settings object.
                    if (m_settings == null)
                    {
                        // Load settings from store
                        m_settings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                    }
                    return m_settings.DebugModeEnabled;
                }
            }
            set
            {
                lock (m_lock)
                {
                    // Setting before any read creates default settings, so fields other than
                    // DebugModeEnabled are saved with default values.
                    m_settings = m_settings ?? new SollarelSettings();
                    m_settings.DebugModeEnabled = value;
                    // Saving here may raise OnPersistenceChanged, which updates m_settings under
                    // the same lock, hence the lock is held across the save.
                    PersistentStore.Save(SollarelSettings.StoreKey, m_settings);
                }
            }
        }

        /// <summary>
        /// Gets or sets the mobile key.
        /// </summary>
        public string MobileKey { get; set; }

        /// <summary>
        /// Gets or sets the email associated with the account to authenticate with a mobile key generated from admin portal.
        /// </summary>
        public string UsernameEmail { get; set; }

        /// <summary>
        /// Cancels the async operation
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            lock (m_lock)
            {
                if (m_loginCts != null)
                {
                    m_loginCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Creates a new data source connection.
        /// </summary> 
        public async Task<SollarelLoginResult> LoginAsync()
        {
            lock (m_lock)
            {
                // Only one login at a time: a second call throws instead of queuing, and the
                // finally block clears the field so the next login can start.
                if (m_loginCts != null)
                {
                    throw new InvalidOperationException("A login command is already in progress. Cancel the current operation before attempting a new one.");
                }
                m_loginCts = new CancellationTokenSource();
            }

            try
            {
                var loginCredentials = new SollarelLoginCredentials(UsernameEmail, MobileKey);

                #region Portal - query user role

                var commandResult = await SollarelAuthenticationProvider.LoginToAdminPortalAsync(loginCredentials, m_loginCts.Token);
                // Cancellation after a completed portal call still aborts, so a cancelled login
                // never saves the key or returns a role.
                m_loginCts.Token.ThrowIfCancellationRequested();
                if (!commandResult.Succeeded)
                {
                    return new SollarelLoginResult(commandResult.Error);
                }

                #region Store/clear the mobile key

                try
                {
                    // The key is saved only after the portal accepts the credentials, so a
                    // rejected key is never stored.
                    PersistentStore.Save<SollarelCredential>("SollarelCredential", new SollarelCredential(UsernameEmail, MobileKey, false));
                }
                catch (Exception e)
                {
                    Logger.TraceError("Error while attempting to save the mobile key:\r\n{0}", e.ToString());

                    try
                    {
                        // If saving fails, any previously stored credential is removed so a stale
                        // key is not used on the next start; failures of the removal are ignored.
                        PersistentStore.Remove<SollarelCredential>("SollarelCredential");
                    }
                    catch
                    {
                        // Surpress exception
                    }
                }
                #endregion

                #endregion
                var result = commandResult.Result;

                return new SollarelLoginResult(
                    SollarelUserRoleConverter.Convert(result.Account.UserRole),
                    result.Account.UserId,
                    result.Account.DisplayName
                    );
            }
            catch (SollarelEndPointException ex)
            {
                Logger.TraceDebug("LoginViewModel - LoginAsync failed : {0}", ex);
                return new SollarelLoginResult(ex);
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation becomes a result rather than an exception; unexpected exceptions
                // are logged and rethrown.
                Logger.TraceDebug("LoginViewModel - LoginAsync canceled");
                return new SollarelLoginResult(ex);
            }
            catch (Exception ex)
            {
                Logger.TraceDebug("LoginViewModel - LoginAsync failed : {0}", ex);
                throw;
            }
            finally
            {
                lock (m_lock)
                {
                    m_loginCts = null;
                }
            }
        }

        private void OnPersistenceChanged(PersistentDataChangedMessage<SollarelSettings> args)
        {
            bool? newDevModeValue = null;

            lock (m_lock)
            {
                // A clone is kept so later changes to the message's object do not alter this
                // instance's settings.
                var newSettings = args.NewValue.Clone();

                // Check for changes on debug mode
                if (m_settings != null && m_settings.DebugModeEnabled != newSettings.DebugModeEnabled)
                {
                    newDevModeValue = newSettings.DebugModeEnabled;
                }

                // Save the new settings
                m_settings = newSettings;
            }
            // The handler is copied and invoked outside the lock, so subscribers can read
            // IsDevMode without blocking on m_lock.
            var handler = DevModeChanged;
            if (newDevModeValue != null && handler != null)
            {
                handler(this, new DevModeChangedArgs(newDevModeValue.GetValueOrDefault()));
            }
        }
    }
}
