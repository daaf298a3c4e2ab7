/*
 * Keeps a single push-notification device registration in the persistent store in step with the
 * backend reached through MobileFrontEndProxy. CreateUpdateDeviceRegistrationAsync hands off to
 * InternalCreateUpdateDeviceRegistrationAsync. That method loads the stored setting and cancels
 * any earlier attempt by replacing m_cancellationTokenSource. It then keeps an unchanged channel
 * as is, updates an existing registration (creating one if the update returns no id), or creates a
 * new one. Each backend call runs through RetryHelper, which retries until it succeeds or is
 * cancelled, and successful results are written back by SaveDeviceRegistrationSetting.
 * DeleteDeviceRegistrationAsync cancels that same token source, so a delete also stops a create or
 * update that is still retrying.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestCommands;

#endregion

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Default device registration helper
    /// </summary>
    [SuppressMessage("ReSharper", "PartialTypeWithSinglePart")]
    public class DefaultDeviceRegistrationHelper : IDeviceRegistrationHelper
    {
        /// <summary>
        /// Passed to every ExecuteWithRetry call, so a failed or null backend answer waits 12000 ms
        /// (12 s) before the next attempt.
        /// </summary>
        private const int RetryDelayInMilliseconds = 12000;

        /// <summary>
        /// These [Dependency] properties are used below without null checks, so they must be
        /// populated by the ResolveAllDependencies call in the constructor before any public method
        /// runs.
        /// </summary>
        [Dependency]
        private IMobilePushFrontEndProxy MobileFrontEndProxy { get; set; }

        [Dependency]
        private Lantedor.Mobile.Core.Data.IPersistentStore PersistentStore { get; set; }

        [Dependency]
        private IRetryHelper RetryHelper { get; set; }

        /// <summary>
        /// Token source of the create or update attempt in flight; replaced on every create/update
        /// call and cancelled by delete.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DefaultDeviceRegistrationHelper()
        {
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Create or update a device registration given the specified platform and push channel.
        /// </summary>
        /// <param name="platform">Platform</param>
        /// <param name="pushChannel">Push Channel</param>
        /// <returns>True if succeded</returns>
        public async Task<bool> CreateUpdateDeviceRegistrationAsync(
            DeviceRegistrationPlatformEnum platform,
            string pushChannel)
        {
            // Passing null makes the internal method create its own token source.
            return await InternalCreateUpdateDeviceRegistrationAsync(
                platform,
                pushChannel,
                null);
        }

        /// <summary>
        /// Delete the device registration.
        /// </summary>
        /// <param name="platform">Platform</param>
        /// <returns>True if success</returns>
        public async Task<bool> DeleteDeviceRegistrationAsync(DeviceRegistrationPlatformEnum platform)
        {
            DeviceRegistrationSetting deviceRegistration
                = PersistentStore.Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);

            // With no stored id there is nothing to delete, which counts as success; cancelling
            // still stops a create that may be retrying and has not saved an id yet.
            if (string.IsNullOrEmpty(deviceRegistration?.DeviceRegistrationId))
            {
                Logger.TraceWarning("Could not find a device registration to delete in persistence.");
                m_cancellationTokenSource?.Cancel();
                return true;
            }

            // A registration made for another platform is left untouched and reported as a
            // failure.
            if (deviceRegistration.Platform != platform)
            {
                Logger.TraceWarning("Could not delete a device registration since the platform changed.");
                return false;
            }

            // A single call with no retry; a null response returns false and keeps the stored
            // setting.
            var response = await MobileFrontEndProxy.DeleteDeviceRegistrationAsync(
                deviceRegistration.DeviceRegistrationId);

            if (response == null)
            {
                return false;
            }

            // Cancel before removing, so a create/update still running sees cancellation, returns
            // false and does not write the setting back.
            m_cancellationTokenSource?.Cancel();
            PersistentStore.Remove<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);
            return true;
        }

        /// <summary>
        /// Internal method for testing, it allows passing cancellationToken directly.
        /// </summary>
        /// <param name="platform">Platform</param>
        /// <param name="pushChannel">Push Channel</param>
        /// <param name="cancellationTokenSource">Cancellation token source</param>
        /// <returns>True if success</returns>
        internal async Task<bool> InternalCreateUpdateDeviceRegistrationAsync(
            DeviceRegistrationPlatformEnum platform,
            string pushChannel,
            CancellationTokenSource cancellationTokenSource)
        {
            // Both null and empty channels throw ArgumentNullException.
            if (string.IsNullOrEmpty(pushChannel))
            {
                throw new ArgumentNullException(nameof(pushChannel));
            }

            DeviceRegistrationSetting deviceRegistration =
                PersistentStore.Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);

            // Cancel any previously running task.
            if (m_cancellationTokenSource != null)
            {
                // The earlier attempt's retry loop then returns default at its next check, and its
                // own IsCancellationRequested test makes it return false without saving.
                m_cancellationTokenSource.Cancel();
                m_cancellationTokenSource.Dispose();
                m_cancellationTokenSource = null;
            }

            // When the cancellation token source is passed (unit test) we don't want to override it.
            m_cancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
            // Kept in a local so the final cancellation checks look at this call's source even if
            // a later call replaces the field.
            CancellationToken cancellationToken = m_cancellationTokenSource.Token;

            if (!string.IsNullOrEmpty(deviceRegistration?.DeviceRegistrationId))
            {
                // A platform change throws rather than re-registering or returning false.
                if (deviceRegistration.Platform != platform)
                {
                    throw new Exception($"Device registration platform value changed. Throwing exception. " +
                                        $"Old value: {deviceRegistration.Platform.ToString()} " +
                                        $"New Value: {platform.ToString()}");
                }

                // Only a changed channel triggers backend work; an identical channel falls through
                // to return true with no call.
                if (deviceRegistration.PushChannel != pushChannel)
                {
                    MobilePushFrontEndResult updateDeviceRegistrationResult =
                        await RetryHelper.ExecuteWithRetry(async () =>
                                                           {
                                                               MobilePushFrontEndResult result = await MobileFrontEndProxy.UpdateDeviceRegistrationAsync(
                                                                   deviceRegistration.DeviceRegistrationId,
                                                                   platform,
                                                                   pushChannel,
                                                                   CancellationTokenSource.CreateLinkedTokenSource(m_cancellationTokenSource.Token).Token);
                                                               // A null result is turned into an exception so
                                                               // ExecuteWithRetry catches it and tries again after
                                                               // the delay.
                                                               if (result == null) { throw new Exception(); }
                                                               return result;
                                                           },
                            m_cancellationTokenSource.Token,
                            RetryDelayInMilliseconds);

                    // If the update answers but without an id, a new registration is created for
                    // the same platform and channel.
                    if (updateDeviceRegistrationResult != null &&
                        string.IsNullOrEmpty(updateDeviceRegistrationResult.DeviceRegistrationId))
                    {
                        updateDeviceRegistrationResult = await RetryHelper.ExecuteWithRetry(async () =>
                                                                                            {
                                                                                                MobilePushFrontEndResult result = await MobileFrontEndProxy.CreateDeviceRegistrationAsync(
                                                                                                    platform,
                                                                                                    pushChannel,
                                                                                                    CancellationTokenSource.CreateLinkedTokenSource(m_cancellationTokenSource.Token).Token);
                                                                                                if (result == null) { throw new Exception(); }
                                                                                                return result;
                                                                                            },
                            cancellationToken,
                            RetryDelayInMilliseconds);
                    }

                    // A null result (cancelled before success), an empty id or a cancellation
                    // leaves the store unchanged and returns false.
                    if (updateDeviceRegistrationResult == null || string.IsNullOrEmpty(updateDeviceRegistrationResult.DeviceRegistrationId) || cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    return SaveDeviceRegistrationSetting(updateDeviceRegistrationResult);
                }

                return true;
            }

            MobilePushFrontEndResult createDeviceRegistrationResult = await RetryHelper.ExecuteWithRetry(async () =>
                                                                  {
                                                                      MobilePushFrontEndResult result = await MobileFrontEndProxy.CreateDeviceRegistrationAsync(
                                                                              platform,
                                                                              pushChannel,
                                                                              CancellationTokenSource.CreateLinkedTokenSource(m_cancellationTokenSource.Token).Token);
                                                                      if (result == null) { throw new Exception(); }
                                                                      return result;
                                                                  },
                                                                  m_cancellationTokenSource.Token,
                                                                  RetryDelayInMilliseconds);

            // Only null and cancellation are checked on this path; the returned id is saved as it
            // is.
            if (createDeviceRegistrationResult == null || cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            return SaveDeviceRegistrationSetting(createDeviceRegistrationResult);
        }

        /// <summary>
        /// Unit test only accessor used to set the cancellation token.
        /// </summary>
        /// <param name="tokenSource">Token Source</param>
        internal void SetCancellationToken_UnitTest(CancellationTokenSource tokenSource)
        {
            // Replaces the field without cancelling or disposing the source it held.
            m_cancellationTokenSource = tokenSource;
        }

        private bool SaveDeviceRegistrationSetting(
            MobilePushFrontEndResult mobilePushFrontEndResult)
        {
            DeviceRegistrationPlatformEnum platform;

            try
            {
                // Accepts "Apns" or "Gcm" in any letter case; for example "gcm" becomes Android.
                // Any other string throws, and the catch below returns false without saving.
                platform = DeviceRegistrationPlatformConverter.ConvertPlatformStringToEnum(mobilePushFrontEndResult.Platform);
            }
            catch (Exception e)
            {
                Logger.TraceError("Error converting platform result to an enum", e);
                return false;
            }

            DeviceRegistrationSetting deviceRegistrationSetting = new DeviceRegistrationSetting
            {
                DeviceRegistrationId = mobilePushFrontEndResult.DeviceRegistrationId,
                Platform = platform,
                PushChannel = mobilePushFrontEndResult.PushChannel,
            };

            // Overwrites whatever setting was stored under the same key.
            PersistentStore.Save(DeviceRegistrationSetting.StoreKey, deviceRegistrationSetting);

            return true;
        }
    }
}
