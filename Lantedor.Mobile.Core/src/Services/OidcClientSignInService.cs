/*
 * Runs an OpenID Connect sign-in for the mobile app against a directory server. A user-entered
 * directory string is turned into an https base URL, and from that base a provider discovery URL
 * and an authority URL are built and fetched through IHttpsRequestService. SignInAsync builds a
 * new OidcClient from the fetched authority data. It then either runs the login through the
 * supplied browser wrapper, or, when a custom URL scheme is given, opens the start URL outside the
 * app and waits for a callback published through the event aggregator. The callback handler, the
 * resume handler and SignInAsync share the current client, the authorize state and a pending
 * TaskCompletionSource, so a callback only completes a sign-in while SignInAsync is waiting on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.OpenID;
using Lantedor.Resources;

using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IBrowser = IdentityModel.OidcClient.Browser.IBrowser;

using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services
{
    internal class OidcClientSignInService : IOidcClientSignInService
    {
        /// <summary>
        /// Default last path segment that ExtractUrlFromDirectory appends when the directory string
        /// contains no slash.
        /// </summary>
        private const string MobileRestLocation = "Mobile";

        /// <summary>
        /// Prefixes that launch a URL in a specific browser; of these, Sanitize reads only
        /// iOS.GoogleChrome_Https.
        /// </summary>
        private static class KnownCustomUrlSchemes
        {
            public static class Android
            {
                public const string Firefox = "firefox://open-url?url=";
                public const string GoogleChrome = "googlechrome://navigate?url=";
            }

            public static class iOS
            {
                public const string GoogleChrome_Https = "googlechromes:";
                public const string GoogleChrome_Http = "googlechrome:";
            }
        }

        /// <summary>
        /// Delay after OnResume before a pending custom-scheme wait is cancelled, so a callback
        /// delivered around the resume can still set the result first, after which TrySetCanceled
        /// has no effect.
        /// </summary>
        private const int CancelOngoingSSOAttemptsUsingCustomUrlSchemeWhenResumingAppInMS = 1000;

        private readonly IHttpsRequestService _httpsRequestService;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IThreadService _threadService;
        private readonly ILogger _logger;
        private readonly INativeHttpHandlerFactory _nativeHttpHandlerFactory;

        /// <summary>
        /// Set only while SignInAsync waits on a custom-scheme sign-in, and reset to default in its
        /// finally block; ProcessResponseAsync completes it and ProcessAppLifecycleEvent cancels
        /// it.
        /// </summary>
        private TaskCompletionSource<OidcLoginResult> _customUrlSchemeOidcLoginResultTaskCompletionSource;
        private OidcClient? _client { get; set; }
        /// <summary>
        /// Filled by PrepareLoginAsync and passed back to ProcessResponseAsync together with the
        /// callback URL, so both halves of a custom-scheme login use the same request state.
        /// </summary>
        private AuthorizeState? _authorizeState { get; set; }
        /// <summary>
        /// Replaced at the start of each SignInAsync call; cancelling the previous one aborts an
        /// earlier sign-in that is still waiting on its linked token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private string GetOpenIdDiscovery(string directoryUrl)
            => $"{directoryUrl}/v2/directoryauth/discovery?";
        private string GetOpenIdAuthority(string directoryUrl)
            => $"{directoryUrl}/v2/directoryauth?provider=openid&appType=mobileclient";

        /// <summary>
        /// Subscribes for the lifetime of the service, so callbacks and lifecycle steps can arrive
        /// even when no sign-in is pending.
        /// </summary>
        public OidcClientSignInService(IHttpsRequestService httpsRequestService,
            IEventAggregator eventAggregator,
            ILogger<OidcClientSignInService> logger,
            ILoggerFactory loggerFactory,
            IThreadService threadService,
            INativeHttpHandlerFactory nativeHttpHandlerFactory)
        {
            eventAggregator.GetEvent<CustomUrlSchemeCallbackEvent>().Subscribe(ProcessResponse);
            eventAggregator.GetEvent<AppLifeCycleEvent>().Subscribe(ProcessAppLifecycleEvent);

            _httpsRequestService = httpsRequestService;
            _logger = logger;
            _loggerFactory = loggerFactory;
            _threadService = threadService;
            _nativeHttpHandlerFactory = nativeHttpHandlerFactory;
        }

        private void ProcessAppLifecycleEvent(AppLifeCycleStep step)
        {
            // Every step other than OnResume is ignored. The continuation reads the field when it
            // runs, so a sign-in that ended within the delay is untouched. A cancelled wait makes
            // WhenAny in SignInAsync return the result task, and its Result then throws; the catch
            // block turns that into an STR_CANCEL_LOGIN error without logging.
            if (step == AppLifeCycleStep.OnResume)
                Task.Delay(CancelOngoingSSOAttemptsUsingCustomUrlSchemeWhenResumingAppInMS).ContinueWith(_ => _customUrlSchemeOidcLoginResultTaskCompletionSource?.TrySetCanceled())
                    .FireAndForget();
        }

        /// <summary>
        /// Returns whatever the request service deserializes from the discovery URL; the declared
        /// type allows null.
        /// </summary>
        public Task<List<OidcProviderData>?> GetIdpsProviderFromRest(string directory, CancellationToken cancellationToken)
        {
            string directoryUrl = ExtractUrlFromDirectory(directory);
            string validateUrl = GetOpenIdDiscovery(directoryUrl);

            return _httpsRequestService.GetData<List<OidcProviderData>>(validateUrl, cancellationToken);
        }

        private string ExtractUrlFromDirectory(string directory, string location = MobileRestLocation)
        {
            directory = directory.Trim();
            var targetedLocation = location;
            if (directory.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                // The scheme is removed first so that the slash check below only sees path
                // separators.
                directory = directory.Substring("https://".Length);
            }
            if (directory.Contains("/"))
            {
                // Trailing slashes are trimmed so that the last segment is a name and not an empty
                // string.
                directory = directory.TrimEnd('/');
                var lastIndexOf = directory.LastIndexOf('/');
                targetedLocation = directory.Substring(lastIndexOf+1);
                directory = directory.Substring(0, lastIndexOf);
            }
            if (!directory.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                directory = directory.Insert(0, "https://");
            }
            return $"{directory}/{targetedLocation}";
        }

        /// <summary>
        /// Event handlers cannot be awaited, so a failure here is logged instead of reaching a
        /// caller.
        /// </summary>
        private void ProcessResponse(string url)
        {
            ProcessResponseAsync(url).OnException(exception =>
            {
                _logger.LogError(exception, "Unable to process the response from the OidcClient");
            })
            .FireAndForget();
        }

        private async Task ProcessResponseAsync(string url)
        {
            // Uses the client and state from the latest SignInAsync call; if no sign-in has run or
            // OidcSignOut cleared the client, this throws and ProcessResponse only logs it.
            var loginResult = await _client.ProcessResponseAsync(url, _authorizeState);
            var oidcLoginResult = EvaluateLoginResult(loginResult);
            // When no sign-in is waiting, the field is null and the result is dropped;
            // TrySetResult also does nothing once the wait was cancelled.
            _customUrlSchemeOidcLoginResultTaskCompletionSource?.TrySetResult(oidcLoginResult);
        }

        /// <summary>
        /// An error result gets a display message from FormatErrorMessage and keeps the raw error
        /// text as detail; a success is converted by OidcConverters.
        /// </summary>
        private OidcLoginResult EvaluateLoginResult(LoginResult loginResult)
        {
            if (loginResult.IsError)
            {
                return OidcLoginResult.FromErrorState(FormatErrorMessage(loginResult.Error), loginResult.Error);
            }

            return OidcConverters.ToValidOidcLoginResult(loginResult);
        }

        /// <summary>
        /// Fetches the authority data, builds a new client, cancels any earlier sign-in and returns
        /// a result. Missing authority data gives a host-unreachable error, the custom-scheme path
        /// gives the callback result or a cancelled state, and any exception gives an
        /// STR_CANCEL_LOGIN error.
        /// </summary>
        public async Task<IOidcLoginResult> SignInAsync(OidcSignInRequest oidcSignInRequest, CancellationToken cancellationToken)
        {
            var directoryUrl = ExtractUrlFromDirectory(oidcSignInRequest.Directory);
            var openIdAuthority = GetOpenIdAuthority(directoryUrl);

            OpenIdAuthoritySignatureData? authorityData = await _httpsRequestService.GetData<OpenIdAuthoritySignatureData>(openIdAuthority, cancellationToken);

            if (authorityData is null)
            {
                return OidcLoginResult.FromErrorState(ResourcesProvider.GetString("STR_HOST_UNREACHABLE"), ResourcesProvider.GetString("STR_HOST_UNREACHABLE"));
            }

            // Accepts the server certificate only when the platform reports no SSL policy errors;
            // both the native handler and the fallback handler use this check.
            bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            }

            // If the factory is null or Create returns null, a plain HttpClientHandler with the
            // same certificate check handles back-channel requests.
            HttpMessageHandler backchannelHandler = _nativeHttpHandlerFactory?.
                                                    WithServerCertificateValidationCallback(ServerCertificateValidationCallback).
                                                    Create() ?? new HttpClientHandler()
                                                    {
                                                        ServerCertificateCustomValidationCallback = ServerCertificateValidationCallback,
                                                    };
            OidcClientOptions oidcClientOptions = new()
            {
                BackchannelHandler = backchannelHandler,

                Authority = authorityData.Authority,
                ClientId = authorityData.ClientId,
                ClientSecret = authorityData.ClientSecret,
                Scope = authorityData.Scope,

                RedirectUri = oidcSignInRequest.RedirectUri,

                IdentityTokenValidator = null, // Didn't find a way to retrieve the jwk keysets on Android

                LoadProfile = false,
                LoggerFactory = _loggerFactory,
                Browser = new BrowserImplementor(oidcSignInRequest.Browser),
                PostLogoutRedirectUri = oidcSignInRequest.PostLogoutRedirectUri,

                Policy = new Policy
                {
                    RequireIdentityTokenSignature = false,
                    Discovery = new DiscoveryPolicy
                    {
                        ValidateEndpoints = false,
                        ValidateIssuerName = false,
                    },
                },
            };

            // Kept in the field so that ProcessResponseAsync can finish a custom-scheme login with
            // this same client.
            _client = new OidcClient(oidcClientOptions);

            LoginRequest loginRequest = new();
            // The provider Id is sent as login_hint on the authorize request.
            loginRequest.FrontChannelExtraParameters.Add(
                "login_hint",
                oidcSignInRequest.Id,
                ParameterReplaceBehavior.None);

            // This defaults to true in OidcSignInRequest, so the login prompt is forced unless the
            // caller turns it off.
            if (oidcSignInRequest.RequiresLoginPrompt)
            {
                loginRequest.FrontChannelExtraParameters.Add(
                    "prompt",
                    "login",
                    ParameterReplaceBehavior.None);
            }

            // Asks the server to return the authorize response in the fragment of the redirect
            // URL.
            loginRequest.FrontChannelExtraParameters.Add(
                "response_mode",
                "fragment",
                ParameterReplaceBehavior.None);

            // We don't cancel the view via the built-in cancellation mechanism as it has a funny behavior on android where the root activity is killed
            // which kills the app
            _cancellationTokenSource?.Cancel();
            // Cancelled before disposal so that an earlier call still linked to this token can end
            // before the source goes away.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            using CancellationTokenSource linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);
            try
            {
                var customUrlScheme = oidcSignInRequest.CustomUrlScheme;

                // A custom URL scheme opens the start URL outside the app, and the result then
                // arrives through ProcessResponse instead of through BrowserImplementor.
                if (!string.IsNullOrEmpty(customUrlScheme))
                {
                    // Created before the URL is opened so that a fast callback already finds
                    // something to complete.
                    _customUrlSchemeOidcLoginResultTaskCompletionSource = new TaskCompletionSource<OidcLoginResult>();
                    var authorizeState = _authorizeState = await _client.PrepareLoginAsync(loginRequest.FrontChannelExtraParameters, linkedCancellationTokenSource.Token);

                    // The launcher runs on the main thread; the URL is the scheme with the start
                    // URL appended by Sanitize.
                    await _threadService.InvokeOnMainThreadAsync(() => Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(Sanitize(customUrlScheme, authorizeState.StartUrl)));

                    _logger.LogDebug("Using custom url scheme: {CustomUrlScheme}", customUrlScheme);

                    // Races cancellation of the linked token, whether from the caller or from a
                    // newer SignInAsync call, against the callback result.
                    var cancellationTokenCancelledTask = linkedCancellationTokenSource.WaitForCancellationAsync(500);
                    var openidResultReceivedTask = _customUrlSchemeOidcLoginResultTaskCompletionSource.Task;
                    var firstTaskToFinish = await Task.WhenAny(cancellationTokenCancelledTask, openidResultReceivedTask);

                    if (firstTaskToFinish == openidResultReceivedTask)
                    {
                        // Returns the callback's value, or throws if the resume handler cancelled
                        // the task; the catch block handles that case.
                        return _customUrlSchemeOidcLoginResultTaskCompletionSource.Task.Result;
                    }
                    else
                    {
                        linkedCancellationTokenSource.Cancel();
                        return OidcLoginResult.FromCancelledState();
                    }
                }

                // Without a custom scheme, the client runs the whole login through
                // BrowserImplementor, started on the main thread.
                var loginResult = await _threadService.InvokeOnMainThreadAsync(() => _client.LoginAsync(loginRequest, linkedCancellationTokenSource.Token));

                return EvaluateLoginResult(loginResult);
            }
            catch (Exception ex)
            {
                // Cancellations wrapped inside another exception are returned without logging; any
                // other exception is logged, including a bare OperationCanceledException that has
                // no inner exception.
                if (ex.InnerException is not TaskCanceledException and not OperationCanceledException)
                {
                    _logger.LogError(ex, "Exception thrown while performing SSO");
                }

                return OidcLoginResult.FromErrorState(ResourcesProvider.GetString("STR_CANCEL_LOGIN"), ex.Message);
            }
            finally
            {
                // Cleared on every exit so that later callbacks and resume events find nothing to
                // complete.
                _customUrlSchemeOidcLoginResultTaskCompletionSource = default;
            }
        }

        private string Sanitize(string customUrlScheme, string startUrl)
        {
            //Google chrome doesn't like https://
            if (customUrlScheme.StartsWith(KnownCustomUrlSchemes.iOS.GoogleChrome_Https, StringComparison.CurrentCultureIgnoreCase)
                && startUrl.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                startUrl = startUrl.Remove(0, "https://".Length);
            }

            return customUrlScheme + startUrl;
        }

        /// <summary>
        /// For text containing "GSC-", returns everything after the first colon, so "GSC-1: Locked"
        /// gives " Locked"; without a colon, IndexOf returns -1 and the whole string is returned.
        /// </summary>
        private string FormatErrorMessage(string error)
        {
            if (error.Contains("GSC-"))
            {
                return error.Substring(error.IndexOf(":") + 1);
            }
            else
            {
                // E.g: invalid_username_or_password
                return ResourcesProvider.GetString("STE_EVENT_TYPE_NAME_USERLOGON_FAILED");
            }
        }

        /// <summary>
        /// Only the client is cleared; a callback processed afterwards throws inside
        /// ProcessResponseAsync and is logged.
        /// </summary>
        public void OidcSignOut()
        {
            _client = null;
        }
    }

    /// <summary>
    /// Adapts the app's IOidcBrowser to the IdentityModel IBrowser that OidcClient calls during
    /// LoginAsync, converting options and results through OidcConverters.
    /// </summary>
    internal sealed class BrowserImplementor : IBrowser
    {
        private readonly IOidcBrowser _browser;

        public BrowserImplementor(IOidcBrowser browser)
        {
            _browser = browser;
        }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var oidcBrowserResult = await _browser.InvokeAsync(OidcConverters.ToOidcBrowserOptions(options), cancellationToken);

            return OidcConverters.ToBrowserResult(oidcBrowserResult);
        }
    }
}
