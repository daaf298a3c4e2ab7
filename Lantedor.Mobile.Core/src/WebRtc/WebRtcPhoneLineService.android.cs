/*
 * Registers a self-managed Android telecom phone account so the app's WebRTC calls can go through
 * the system telecom service. The handle is fixed at construction.
 * EnsurePhoneLineRegistrationAsync registers only while no earlier attempt on this instance has
 * succeeded. RegisterPhoneLineAsync first obtains permissions, then reuses an account
 * TelecomManager already knows or builds a new one, and finally registers it. The outcome is kept
 * in the flag that IsPhoneLineRegistered exposes, and the handle is also offered alone or in a
 * Bundle under TelecomManager.ExtraPhoneAccountHandle.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.OS;
using Android.Telecom;
using AndroidX.Core.Content;
using Lantedor.Mobile.Core.Permissions;
using Lantedor.Mobile.Core.Services;
using Microsoft.Extensions.Logging;
using Permission = Android.Content.PM.Permission;

namespace Lantedor.Mobile.Core.WebRtc
{
    internal class WebRtcPhoneLineService : IWebRtcPhoneLineService
    {
        /// <summary>
        /// Value of PhoneAccount.CapabilitySelfManaged in the Android telecom API, which marks the
        /// account as a line managed by the app.
        /// </summary>
        private const int SELF_MANAGED_PHONELINE_CAPABILITY = 0x00000800;
        /// <summary>
        /// Tags the permission request so OnPermissionRequestResult ignores results that belong to
        /// other requests.
        /// </summary>
        private const int REQUEST_CODE = 5555;
        private readonly IPermissionsService _permissionService;
        private readonly IApplicationContextProvider _applicationContextProvider;
        private readonly TelecomManager _telecomManager;
        private readonly ILogger _logger;
        private PhoneAccountHandle _phoneAccountHandle;
        private PhoneAccount _phoneAccount;
        private bool _isPhoneLineRegistered;

        public bool IsPhoneLineRegistered => _isPhoneLineRegistered;

        public WebRtcPhoneLineService(IApplicationContextProvider contextProvider,
                                           IPermissionsService permissionService,
                                           ILogger<WebRtcPhoneLineService> logger)
        {
            _applicationContextProvider = contextProvider;
            _permissionService = permissionService;
            _telecomManager = (TelecomManager)_applicationContextProvider.ApplicationContext.GetSystemService(Android.Content.Context.TelecomService)!;
            _phoneAccountHandle = WebRtcPhoneAccountHandle.Handle;
            _logger = logger;
        }

        public async Task<bool> EnsurePhoneLineRegistrationAsync()
        {
            _logger.LogDebug("Requesting call creation. Is phone line registered: {IsPhoneLineRegistered}.", _isPhoneLineRegistered);

            if (!_isPhoneLineRegistered)
            {
                return await RegisterPhoneLineAsync();
            }

            return true;
        }

        public async Task<bool> RegisterPhoneLineAsync()
        {
            try
            {
                // A refusal ends the attempt without changing the flag. If the Phone permission
                // request throws, the outer catch logs it and the previous flag value is returned.
                if (!await TryGetPermissionsToSetupPhoneLineAsync())
                {
                    return false; // Does not have sufficient permissions
                }

                // An account already registered with the system is reused; registering the same
                // handle again replaces that account rather than adding a second line.
                if (TryGetPhoneAccount(out PhoneAccount phoneAccount))
                {
                    _phoneAccount = phoneAccount;
                }
                else
                {
                    try
                    {
                        // The line id doubles as the account label shown by the system.
                        var phoneAccountBuilder =
                            new PhoneAccount.Builder(_phoneAccountHandle, WebRtcPhoneAccountHandle.PHONE_LINE_ID);

                        phoneAccountBuilder
                            .SetCapabilities(SELF_MANAGED_PHONELINE_CAPABILITY);

                        _phoneAccount = phoneAccountBuilder
                            .Build();

                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError($"An error occured while attempting to build the webrtc phone line. {ex}");
                    }
                }

                // The flag reflects only this registration call, so a failure here clears an
                // earlier success.
                bool registrationSucceeded = false;

                try
                {
                    _telecomManager!.RegisterPhoneAccount(_phoneAccount);
                    registrationSucceeded = true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError($"An error occured while attempting to register the webrtc phone line. {ex}");
                }

                _isPhoneLineRegistered = registrationSucceeded;
                if (!_isPhoneLineRegistered)
                {
                    _logger.LogDebug("Unable to register phone line");
                }
                else
                {
                    _logger.LogDebug("Registered phone line successfully");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Phone registration failed");
            }
            
            return _isPhoneLineRegistered;
        }

        public Bundle GetPhoneAccountHandleBundle()
        {
            Bundle handleBundle = new Bundle();
            handleBundle.PutParcelable(TelecomManager.ExtraPhoneAccountHandle, _phoneAccountHandle);

            return handleBundle;
        }

        public PhoneAccountHandle GetPhoneAccountHandle()
        {
            return _phoneAccountHandle;
        }

        private async Task<bool> TryGetPermissionsToSetupPhoneLineAsync()
        {
            // On Android 8.0 (API 26) and later, a missing ReadPhoneNumbers permission is
            // requested directly and its answer decides the result, and the Phone permission below
            // is not requested in that call. Otherwise the Phone permission is obtained with a
            // rationale shown after an OS denial, and a refusal throws instead of returning false.
            if (OperatingSystem.IsAndroidVersionAtLeast((int)Android.OS.BuildVersionCodes.O) &&
                _applicationContextProvider.Activity.CheckCallingOrSelfPermission(Manifest.Permission.ReadPhoneNumbers) is not Permission.Granted)
            {
                return await RequestPhoneNumbersPermissionAsync();
            }

            await _permissionService
                    .GetPermission(Permissions.Permission.Phone)
                    .WithRationale(Resources.ResourcesProvider.GetString(Resources.ResourceKeys.STE_MESSAGE_INFO_ALLOW_SIPELIA_CALLS), RationaleTiming.AfterOSPromptIfPermissionDenied)
                    .ObtainPermissionOrThrowAsync();

            return true;
        }

        private async Task<bool> RequestPhoneNumbersPermissionAsync()
        {
            // The result arrives through PermissionResultProvider, so the handler is attached
            // before the request and detached once the matching result completes the task.
            var requestCompletion = new TaskCompletionSource<Permission[]>();
            PermissionResultProvider.PermissionResult += OnPermissionRequestResult;

            _applicationContextProvider.Activity.RequestPermissions(new string[] { Manifest.Permission.ReadPhoneNumbers }, REQUEST_CODE);

            Permission[] permissionRequest = await requestCompletion.Task;
            PermissionResultProvider.PermissionResult -= OnPermissionRequestResult;

            // Only results with REQUEST_CODE complete the task; TrySetResult ignores a repeated
            // result.
            void OnPermissionRequestResult(object sender, PermissionResult result)
            {
                if (result.RequestCode == REQUEST_CODE)
                {
                    requestCompletion.TrySetResult(result.GrantResults);
                }
            }

            // A single permission was requested, so the first grant result decides the outcome.
            return permissionRequest[0] is Permission.Granted;
        }

        private bool TryGetPhoneAccount(out PhoneAccount phoneAccount)
        {
            // A null result means no account with this handle is registered yet.
            phoneAccount = _telecomManager.GetPhoneAccount(_phoneAccountHandle);
            return phoneAccount != null;
        }
    }
}
