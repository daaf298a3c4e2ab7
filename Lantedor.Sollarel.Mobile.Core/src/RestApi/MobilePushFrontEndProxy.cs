using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestCommands;
using Lantedor.Sollarel.Mobile.Core.RestCommands.PushNotification;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    /// <summary>
    /// Implementation for MobilePushFrontEndProxy
    /// </summary>
    public class MobilePushFrontEndProxy : IMobilePushFrontEndProxy
    {
        [Dependency]
        private ISollarelAuthenticationProvider AuthenticationProvider { get; set; }

        [Dependency]
        private IEndPointProvider EndPointProvider { get; set; }

        [Dependency]
        private IIdentityService IdentityService { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public MobilePushFrontEndProxy()
        {
            // Property injection fills the [Dependency] members here, so every method reads them
            // only after construction has resolved them.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Create a device registration async from the mobile cloud push api for an user
        /// </summary>
        /// <param name="platform">Platform to use for the device registration</param>
        /// <param name="pushChannel">Push channel to use for the device registration</param>
        /// <param name="cancellationToken">The task cancellation token source</param>
        /// <returns>the MobilePushFrontEndResult</returns>
        public async Task<MobilePushFrontEndResult> CreateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum platform, string pushChannel, CancellationToken cancellationToken)
        {
            // An empty channel is rejected the same as null, and both throw ArgumentNullException,
            // outside the try so the caller sees it rather than a null result.
            if (string.IsNullOrEmpty(pushChannel))
                throw new ArgumentNullException("pushChannel");
            try
            {
                // The endpoint is fetched and a fresh token requested on every call, so each
                // request carries the current user's credentials rather than a cached value.
                var pushChannelApiEp = await EndPointProvider.GetMobilePushApiEndPointAsync();
                var credentials = await IdentityService.GetSecurityTokenAsync(AuthenticationProvider.CurrentSollarelCredentials);
                var result = await new CreateDeviceRegistrationCommand(pushChannelApiEp.RestUrl, platform, pushChannel, credentials.AccessToken).ExecuteAsync(cancellationToken);

                // A failed command is logged with its channel id and reported to the caller as
                // null, not as an exception.
                if (!result.Succeeded)
                {
                    Logger.TraceWarning("channelId: {0} - CreateDeviceRegistrationAsync call failed: {1}", result.ChannelId, result.Error);
                    return null;
                }
                return result.Result;
            }
            catch (Exception e)
            {
                // Any exception from endpoint lookup, token retrieval or the command, including
                // cancellation, is swallowed and turns into a null return.
                Logger.TraceError("CreateDeviceRegistrationAsync Error: {0}", e);
            }
            return null;
        }

        /// <summary>
        /// Update a device registration async from the mobile cloud push api for an user
        /// </summary>
        /// <param name="deviceRegistrationId">Device registration Id for the app</param>
        /// <param name="platform">Platform to use for the device registration</param>
        /// <param name="pushChannel">Push channel to use for the device registration</param>
        /// <param name="cancellationToken">The task cancellation token source</param>
        /// <returns>the MobilePushFrontEndResult</returns>
        public async Task<MobilePushFrontEndResult> UpdateDeviceRegistrationAsync(string deviceRegistrationId, DeviceRegistrationPlatformEnum platform, string pushChannel, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(deviceRegistrationId))
                throw new ArgumentNullException("deviceRegistrationId");

            if (string.IsNullOrEmpty(pushChannel))
                throw new ArgumentNullException("pushChannel");

            try
            {
                var pushChannelApiEp = await EndPointProvider.GetMobilePushApiEndPointAsync();
                var credentials = await IdentityService.GetSecurityTokenAsync(AuthenticationProvider.CurrentSollarelCredentials);
                var result = await new UpdateDeviceRegistrationCommand(pushChannelApiEp.RestUrl, deviceRegistrationId, platform, pushChannel, credentials.AccessToken).ExecuteAsync(cancellationToken);

                if (!result.Succeeded)
                {
                    Logger.TraceWarning("channelId: {0} - UpdateDeviceRegistrationAsync call failed: {1}", result.ChannelId, result.Error);
                    var ex = result.Error as RestApiResponseException;
                    // A 404 means the registration no longer exists on the server; an empty result
                    // is returned instead of null so callers can tell "gone" apart from other
                    // failures.
                    if (ex?.ErrorCode == 404)
                    {
                        // This empty result is the only non-null value returned on failure; any
                        // other error code, or an error that is not a RestApiResponseException,
                        // gives null.
                        return new MobilePushFrontEndResult();
                    }
                    return null;
                }
                return result.Result;
            }
            catch (Exception e)
            {
                Logger.TraceError("UpdateDeviceRegistrationAsync Error: {0}", e);
            }
            return null;
        }

        /// <summary>
        /// Delete a device registration async from the mobile cloud push api for an user
        /// </summary>
        /// <param name="deviceRegistrationId">The id of the device registration to be deleted</param>
        /// <returns>Returns the MobilePushFrontEndResult</returns>
        public async Task<MobilePushFrontEndResult> DeleteDeviceRegistrationAsync(string deviceRegistrationId)
        {
            if (string.IsNullOrEmpty(deviceRegistrationId))
                throw new ArgumentNullException("deviceRegistrationId");

            try
            {
                var pushChannelApiEp = await EndPointProvider.GetMobilePushApiEndPointAsync();
                var credentials = await IdentityService.GetSecurityTokenAsync(AuthenticationProvider.CurrentSollarelCredentials);
                // Unlike create and update, this call takes no cancellation token, so a delete
                // cannot be cancelled by the caller once started.
                var result = await new DeleteDeviceRegistrationCommand(pushChannelApiEp.RestUrl, deviceRegistrationId, credentials.AccessToken).ExecuteAsync();

                if (!result.Succeeded)
                {
                    Logger.TraceWarning("channelId: {0} - DeleteDeviceRegistrationAsync call failed: {1}", result.ChannelId, result.Error);
                    // A failed delete yields null just like an exception does, so callers cannot
                    // distinguish the two.
                    return null;
                }
                return result.Result;
            }
            catch (Exception e)
            {
                Logger.TraceError("DeleteDeviceRegistrationAsync Error: {0}", e);
            }
            return null;
        }
    }
}
