/*
 * View model behind a login screen. It probes a typed server address over HTTPS and, unless SSL is
 * forced, over plain HTTP in parallel. It then signs in with the chosen protocol and saves the
 * server configuration and credentials to ConfigStore on success. GetServerApiVersionAsync,
 * LoginAsync and TestLinkAsync each own a cancellation source that m_lock guards; a second call
 * while one is in flight throws, and Cancel() signals every live source. It also deletes a
 * server's configuration together with its certificates, favorites, layouts, caches and
 * thumbnails, and relays debug-mode notifications from the message bus as DevModeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.ViewModels
{
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Messaging;

    /// <summary>
    /// View model for the Login screen.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Object used as thread synchronizer.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Tasks for server api maangement.
        /// </summary>
        private readonly IList<Task<RestApiCommandResult<ServerApiCommandResult>>> m_serverApiTasks = new List<Task<RestApiCommandResult<ServerApiCommandResult>>>();

        /// <summary>
        /// Tasks for test linking.
        /// </summary>
        private readonly IList<Task<RestApiCommandResult<TestLinkCommandResult>>> m_testLinkTasks = new List<Task<RestApiCommandResult<TestLinkCommandResult>>>();

        /// <summary>
        /// Handles the debug mode setting changed notification.
        /// </summary>
        private MessageBusHandler<DebugSettingNotification> m_debugSettingsSubscriptionHandler;

        /// <summary>
        /// Cancellation used for the login task.
        /// </summary>
        private CancellationTokenSource m_loginCts;

        /// <summary>
        /// Cancellation token for server api task.
        /// </summary>
        private CancellationTokenSource m_serverApiCts;

        /// <summary>
        /// Cancellation used for testing the link of the server.
        /// </summary>
        private CancellationTokenSource m_testLinkCts;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        public LoginViewModel()
            : base(Guid.Empty)
        {
            // The configurations are fetched once and kept; later edits change this instance and
            // then write it back to ConfigStore as a whole.
            ServerConfigs = ConfigStore.ServerConfigurations;
            if (ServerConfigs == null)
            {
                throw new InvalidOperationException("server configuration should not be null");
            }

            // Debug-setting notifications arrive through OnDebugSettingChanged, which turns them
            // into DevModeChanged events for the view.
            var bus = ConfigStore.MessageBus;
            m_debugSettingsSubscriptionHandler = new MessageBusHandler<DebugSettingNotification>(OnDebugSettingChanged);
            bus.Subscribe(m_debugSettingsSubscriptionHandler);
        }

        /// <summary>
        /// Event triggered when Dev mode has changed.
        /// </summary>
        public event EventHandler<DevModeChangedArgs> DevModeChanged;


        /// <summary>
        /// Gets or sets the favorites provider.
        /// </summary>
        [Dependency]
        public IFavoritesProvider FavoritesProvider { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to force SSL.
        /// </summary>
        public bool ForceSsl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a development mode.
        /// </summary>
        public bool IsDevMode
        {
            get
            {
                // IsDevMode keeps no state of its own; it reads through to the persisted debug
                // settings each time.
                return ConfigStore.DebugModeSettings.DebugModeEnabled;
            }

            set
            {
                // Reads the whole settings object, changes one flag and assigns the object back,
                // so the change goes through the ConfigStore setter rather than relying on editing
                // the fetched instance.
                var debugSettings = ConfigStore.DebugModeSettings;
                debugSettings.DebugModeEnabled = value;
                ConfigStore.DebugModeSettings = debugSettings;
            }
        }

        /// <summary>
        /// Gets or sets the password text.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the SelfSignedCertificateManager.
        /// </summary>
        [Dependency]
        public ISelfSignedCertificateManager SelfSignedCertificateManager { get; set; }

        /// <summary>
        /// Gets or sets the server address text.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets the server configurations.
        /// </summary>
        public ServerConfigurationsModel ServerConfigs { get; private set; }

        /// <summary>
        /// Gets or sets the thumbnail provider.
        /// </summary>
        [Dependency]
        public IThumbnailProvider ThumbnailProvider { get; set; }

        /// <summary>
        /// Gets or sets the username text.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Cancels all currently running commands.
        /// And resets the UI in an idle state.
        /// </summary>
        public override void Cancel()
        {
            // Each of the three checks below runs under m_lock, the same lock the async commands
            // use to create and clear their sources.
            base.Cancel();
            lock (m_lock)
            {
                // Tests the task list rather than the source; the list is non-empty only while
                // GetServerApiVersionAsync holds a live m_serverApiCts.
                if (m_serverApiTasks.Count > 0)
                {
                    m_serverApiCts.Cancel();
                }

                if (m_loginCts != null)
                {
                    m_loginCts.Cancel();
                }

                if (m_testLinkCts != null)
                {
                    m_testLinkCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Deletes the configuration of a given server.
        /// </summary>
        /// <param name="serverAddress">Address of the server.</param>
        public void DeleteConfiguration(string serverAddress)
        {
            // RemoveConfiguration returns Guid.Empty when nothing is cleaned up; otherwise the
            // returned id keys every per-server store cleared below.
            var newFavoriteId = ServerConfigs.RemoveConfiguration(serverAddress);
            ConfigStore.ServerConfigurations = ServerConfigs;

            if (newFavoriteId != Guid.Empty)
            {
                var serverUri = new Uri($"http://{serverAddress}");
                SelfSignedCertificateManager.RemoveAllAcceptedCertificates(serverUri.Host);
                FavoritesProvider.RemoveAllFavoritesForServer(newFavoriteId);
                // Layout and cache services are optional; when the container cannot resolve them,
                // their cleanup is skipped without error.
                if (DependencyResolver.Container.TryResolve<ISavedTileLayoutsProvider>(out var layoutsProvider))
                {
                    layoutsProvider.RemoveAllSavedLayoutsForServer(newFavoriteId);
                }

                if (DependencyResolver.Container.TryResolve<IEntityListCacheManager>(out var cacheManager))
                {
                    cacheManager.DeleteEntityListCacheForServer(newFavoriteId);
                }

                ThumbnailProvider.TryDeleteAllThumbnailsForServer(newFavoriteId);
            }
        }

        /// <summary>
        /// Performs an asynchronous command to retrieve the server api version.
        /// </summary>
        /// <returns><see cref="ServerApiCommandResult"/> object containing the result of the underlying command.</returns>
        public async Task<Tuple<RestApiCommandResult<ServerApiCommandResult>, bool>> GetServerApiVersionAsync()
        {
            // Set only after the in-progress check passes, so a rejected second call does not
            // cancel and null the source of the call that is still running.
            var ownsServerApiTasks = false;
            try
            {
                Task<RestApiCommandResult<ServerApiCommandResult>> httpTask = null;
                Task<RestApiCommandResult<ServerApiCommandResult>> httpsTask;
                lock (m_lock)
                {
                    if (m_serverApiTasks.Count > 0)
                    {
                        throw new InvalidOperationException(
                            "A command is already in progress. Cancel the current operation before attempting a new one.");
                    }

                    m_serverApiCts = new CancellationTokenSource();
                    ownsServerApiTasks = true;
                    var httpsCommand = new ServerApiCommand(new Uri($"https://{Server}"));
                    // The HTTPS probe always runs; both probes share m_serverApiCts, so one Cancel
                    // stops them together.
                    httpsTask = Task.Run(() => httpsCommand.ExecuteAsync(m_serverApiCts.Token));
                    m_serverApiTasks.Add(httpsTask);
                }

                if (!ForceSsl)
                {
                    // Without ForceSsl a plain HTTP probe races the HTTPS one; httpTask stays null
                    // when SSL is forced.
                    var httpCommand = new ServerApiCommand(new Uri($"http://{Server}"));
                    httpTask = Task.Run(() => httpCommand.ExecuteAsync(m_serverApiCts.Token));
                    m_serverApiTasks.Add(httpTask);
                }

                Task<RestApiCommandResult<ServerApiCommandResult>> finishedTask = null;
                var failedTasks = 0;
                // Waits for probes in completion order and stops at the first success, so a fast
                // HTTP success returns while HTTPS is still pending.
                while (m_serverApiTasks.Count > 0)
                {
                    finishedTask = await Task.WhenAny(m_serverApiTasks);
                    m_serverApiTasks.Remove(finishedTask);

                    if (finishedTask.Result.Succeeded)
                    {
                        break;
                    }

                    // failedTasks reaches 2 only when both probes failed, which guarantees
                    // httpTask is non-null at the GetMostRelevantFailure call.
                    ++failedTasks;
                    var whenFinishedTask = finishedTask == httpsTask;
                    if (whenFinishedTask)
                    {
                        // A first-contact self-signed certificate on HTTPS ends the wait at once,
                        // so the caller can ask the user to accept it instead of waiting on HTTP.
                        if (finishedTask.Result.Error is CertificateErrorException certificateError
                            && certificateError.Code == CertificateErrorExceptionCode.FirstAttemptWithSelfSignedCertificate)
                        {
                            break;
                        }
                    }
                }

                // Probes still running after the loop are abandoned; this continuation observes
                // their exceptions and logs them if they later fault.
                foreach (var failedTask in m_serverApiTasks)
                {
                    failedTask.ContinueWith(
                        t =>
                        {
                            // explore the exception to prevent unhandled exception. And still allow the user to retry the operation.
                            var exception = t.Exception;
                            if (DependencyResolver.Container.CanResolve<ILogger>())
                            {
                                DependencyResolver.Container.Resolve<ILogger>().TraceDebug(exception.ToString());
                            }
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
                }

                m_serverApiTasks.Clear();

                // Already completed, so this await just takes its result.
                var result = await finishedTask;

                // A Cancel() that arrived while probes ran discards whatever finished; the catch
                // below turns it into a canceled result with the flag false.
                m_serverApiCts.Token.ThrowIfCancellationRequested();
                if (failedTasks > 1)
                {
                    // With both failed, the list order puts HTTP first, so HTTP wins a tie of
                    // equal relevance; the flag reports whether HTTPS's failure was chosen.
                    var finalResult = GetMostRelevantFailure(new List<RestApiCommandResult<ServerApiCommandResult>> { httpTask.Result, httpsTask.Result });
                    return new Tuple<RestApiCommandResult<ServerApiCommandResult>, bool>(finalResult, finalResult == httpsTask.Result);
                } 
                else
                {
                    // The flag is true when the returned result came from HTTPS. Example: HTTPS
                    // succeeds first, giving (result, true). HTTP succeeds first, giving (result,
                    // false). A self-signed-certificate break gives the HTTPS failure with true.
                    return new Tuple<RestApiCommandResult<ServerApiCommandResult>, bool>(result, finishedTask == httpsTask);
                }
            }
            catch (OperationCanceledException e)
            {
                Logger.TraceDebug("LoginViewModel - GetServerApiVersionAsync canceled");
                return new Tuple<RestApiCommandResult<ServerApiCommandResult>, bool>(new RestApiCommandResult<ServerApiCommandResult>(e, string.Empty), false);
            }
            catch (Exception e)
            {
                Logger.TraceDebug("LoginViewModel - GetServerApiVersionAsync failed : {0}", e);
                throw;
            }
            finally
            {
                // Cancelling here signals any abandoned probe to stop; nulling the source and
                // clearing the list let a new call start.
                if (ownsServerApiTasks)
                {
                    lock (m_lock)
                    {
                        m_serverApiCts.Cancel();
                        m_serverApiCts = null;
                    }

                    m_serverApiTasks.Clear();
                }
            }
        }

        /// <summary>
        /// Performs an asynchronous command to login the user.
        /// </summary>
        /// <param name="useSsl">Indicates if Ssl should be used.</param>
        /// <param name="passwordConfirmed">Indicates if a certificate warning has been received and dialog confirmed by the user.</param>
        /// <returns><see cref="LoginCommandResult"/> object containing the result of the underlying command.</returns>
        public async Task<RestApiCommandResult<LoginCommandResult>> LoginAsync(bool useSsl, bool passwordConfirmed = false)
        {
            // Only one login may run at a time; m_loginCts doubles as the in-progress marker.
            lock (m_lock)
            {
                if (m_loginCts != null)
                {
                    throw new InvalidOperationException(
                        "A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                // Under ForceSsl a plain-HTTP login is refused before any request is made.
                if (ForceSsl && !useSsl)
                {
                    throw new ArgumentException("Cannot use insecure login when forcing SSL.");
                }

                m_loginCts = new CancellationTokenSource();
            }

            var protocol = useSsl ? "https" : "http";

            try
            {
                var endpoint = new Uri($"{protocol}://{Server}");
                // passwordConfirmed carries the user's answer to an earlier certificate warning
                // into the credentials.
                var credentials = new ScMobileLoginCredentials(Username, Password, passwordConfirmed, false, endpoint);
                var result = await ScMobileAuthenticationProvider.LoginAsync(credentials, m_loginCts.Token);

                if (result.Succeeded)
                {
                    // Configurations are matched by exact address string, so "host" and "host:443"
                    // count as different servers.
                    var previousConfig = ServerConfigs.Configurations.Where(s => s.Address == Server).FirstOrDefault();

                    if (previousConfig != null)
                    {
                        // The stored credentials are replaced, not appended to, so the
                        // configuration keeps only the latest successful user and password.
                        previousConfig.ClearCredentials();
                        previousConfig.AddCredential(new CredentialModel { Username = Username, Password = Password });
                        previousConfig.LastUser = Username;
                        // The saved Https flag records ForceSsl, not the useSsl value of this
                        // attempt.
                        previousConfig.Https = ForceSsl;
                        // Linking the session to the configuration id lets later per-server data,
                        // such as favorites and thumbnails, be stored under that id.
                        AuthenticationProvider.CurrentCredentials.ServerConfigId = previousConfig.ConfigId;
                    }
                    else
                    {
                        var newConfig = new ServerConfigurationModel(Server, ForceSsl);
                        newConfig.AddCredential(new CredentialModel { Username = Username, Password = Password });
                        newConfig.LastUser = Username;
                        ServerConfigs.AddOrUpdateConfiguration(newConfig);
                        AuthenticationProvider.CurrentCredentials.ServerConfigId = newConfig.ConfigId;
                    }

                    ServerConfigs.LastLogon = Server;
                    ConfigStore.ServerConfigurations = ServerConfigs;
                }

                // Runs after the configuration is saved, so a login cancelled during the request
                // still persists its credentials but is then logged out in the catch below.
                m_loginCts.Token.ThrowIfCancellationRequested();
                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.TraceDebug("LoginViewModel - Login canceled");
                // Logging out undoes the session that the completed request may have opened before
                // the cancellation was seen.
                AuthenticationProvider.LogoutAsync();
                return new RestApiCommandResult<LoginCommandResult>(e, string.Empty);
            }
            catch (Exception e)
            {
                Logger.TraceDebug("LoginViewModel - LoginAsync (SSL: {0}) failed : {1}", useSsl, e);
                throw;
            }
            finally
            {
                lock (m_lock)
                {
                    // Cleared in every outcome, including rethrown errors, so a failed login never
                    // blocks the next attempt.
                    m_loginCts = null;
                }
            }
        }

        /// <summary>
        /// Performs an asynchronous command to test the server's link via HTTPS or HTTP.
        /// </summary>
        /// <returns><see cref="TestLinkCommandResult"/> object containing the result of the underlying command.</returns>
        public async Task<RestApiCommandResult<TestLinkCommandResult>> TestLinkAsync()
        {
            // Only one link test may run at a time; m_testLinkCts is the marker.
            lock (m_lock)
            {
                if (m_testLinkCts != null)
                {
                    throw new InvalidOperationException(
                        "A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_testLinkCts = new CancellationTokenSource();
            }

            try
            {
                // Both link probes share one cancellation source, so Cancel() stops them together.
                var httpsCommand = new TestLinkCommand(new Uri($"https://{Server}"));
                var httpsTask = Task.Run(() => httpsCommand.ExecuteAsync(m_testLinkCts.Token));
                m_testLinkTasks.Add(httpsTask);

                if (!ForceSsl)
                {
                    var httpCommand = new TestLinkCommand(new Uri($"http://{Server}"));
                    var httpTask = httpCommand.ExecuteAsync(m_testLinkCts.Token);
                    m_testLinkTasks.Add(httpTask);
                }

                // Unlike GetServerApiVersionAsync, this waits for every probe to finish, so the
                // slower protocol sets the total time.
                await Task.WhenAll(m_testLinkTasks);
                // A cancel that came during the wait discards the results and yields the canceled
                // result below.
                m_testLinkCts.Token.ThrowIfCancellationRequested();
                // Returns the first successful probe in list order, HTTPS before HTTP; if none
                // succeeded, the HTTPS result is returned because it is always first.
                return m_testLinkTasks.Any(x => x.Result.Succeeded) ? m_testLinkTasks.First(x => x.Result.Succeeded).Result : m_testLinkTasks.First().Result;
            }
            catch (OperationCanceledException e)
            {
                Logger.TraceDebug("LoginViewModel - TestLinkAsync canceled");
                return new RestApiCommandResult<TestLinkCommandResult>(e, string.Empty);
            }
            catch (Exception e)
            {
                Logger.TraceDebug("LoginViewModel - TestLinkAsync failed : {0}", e);
                throw;
            }
            finally
            {
                // Cancelling before nulling signals any probe still tied to the token; the task
                // list is then emptied for the next call.
                lock (m_lock)
                {
                    if (m_testLinkCts != null)
                    {
                        m_testLinkCts.Cancel();
                    }

                    m_testLinkCts = null;
                }

                m_testLinkTasks.Clear();
            }
        }

        /// <summary>
        /// Updates the configuration of a server.
        /// </summary>
        /// <param name="configuration">Configuration to update.</param>
        public void UpdateConfiguration(ServerConfigurationModel configuration)
        {
            // Changes are written back to ConfigStore immediately, as in DeleteConfiguration and
            // LoginAsync.
            ServerConfigs.AddOrUpdateConfiguration(configuration);
            ConfigStore.ServerConfigurations = ServerConfigs;
        }

        /// <summary>
        /// Get the most revelant failure from a group of failures.
        /// </summary>
        /// <param name="results">Failures to sort through.</param>
        private static RestApiCommandResult<ServerApiCommandResult> GetMostRelevantFailure(List<RestApiCommandResult<ServerApiCommandResult>> results)
        {
            // Failures are ranked: an error response from the API first, then a certificate error,
            // then whatever is first in the list.
            var restApiException = results.FirstOrDefault(x => x.Error is RestApiResponseException);
            if (restApiException != null)
            {
                return restApiException;
            }

            var certificateException = results.FirstOrDefault(x => x.Error is CertificateErrorException);
            if (certificateException != null)
            {
                return certificateException;
            }

            // The list is never empty here because the only caller passes two results.
            return results.First();
        }

        private void OnDebugSettingChanged(DebugSettingNotification notification)
        {
            // When the notification carries no new settings, the event reports the default value
            // of a freshly built DebugSettingsModel.
            DevModeChanged?.Invoke(this, new DevModeChangedArgs(notification.New?.DebugModeEnabled ?? new DebugSettingsModel().DebugModeEnabled));
        }

        /// <summary>
        /// Carries the new dev-mode flag to DevModeChanged subscribers; the value is fixed at
        /// construction.
        /// </summary>
        public class DevModeChangedArgs : EventArgs
        {
            public DevModeChangedArgs(bool newDevMode)
            {
                NewDevMode = newDevMode;
            }

            public bool NewDevMode { get; private set; }
        }
    }
}
