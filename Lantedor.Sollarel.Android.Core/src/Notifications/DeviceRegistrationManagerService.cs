/*
 * Runs as a non-exported IntentService that retires old push registrations. An intent may carry an
 * expired registration id, which is encrypted and appended to a queue persisted as XML. Then the
 * oldest queued entry is decrypted and sent to the push front-end for deletion. The entry leaves
 * the queue only when that call returns a non-null result. A static semaphore lets one handler at
 * a time load, change and save the queue, and each intent deletes at most one entry, so a backlog
 * drains one entry per intent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Security;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Common;
using DependencyAttribute = Lantedor.Mobile.Core.IoC.DependencyAttribute;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    [Service(Exported = false)]
    public class DeviceRegistrationManagerService : IntentService
    {
        /// <summary>
        /// Static, so every instance shares it. A count of 1 makes it a mutex around the load,
        /// change and save of the persisted queue.
        /// </summary>
        static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        [Dependency]
        private IMobilePushFrontEndProxy MobileFrontEndProxy { get; set; }

        [Dependency]
        private IPersistentStore PersistentStore { get; set; }

        public DeviceRegistrationManagerService()
            : base("RegistrationManagerService")
        {
            // Fills the [Dependency] properties when the service is built, before any intent is
            // handled.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first await that does not finish at
        /// once. The semaphore keeps a later run from overlapping the remainder of this one.
        /// </summary>
        protected override async void OnHandleIntent(Intent intent)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                var expiredRegistrationId = intent.GetStringExtra(NotificationsHelper.IntentExpiredRegistrationIdKey);
                
                if (!string.IsNullOrEmpty(expiredRegistrationId))
                {
                    // The new id is queued and saved first, so it survives even if the deletion
                    // below fails. The deletion then works on the oldest entry, which may be an
                    // earlier one.
                    DeleteDeviceRegistration(expiredRegistrationId);
                }

                // Runs even when the intent carried no id, so any intent retries the head of the
                // queue.
                await DeleteDeviceRegistrationAsync();
            }
            catch (Exception ex)
            {
                Logger.TraceError("DeviceRegistrationManagerService: Failed to get a registration token\r\n" + ex.ToString());
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
        
        private async Task DeleteDeviceRegistrationAsync()
        {
            var deviceRegistrationsListString =
                PersistentStore.Load<string>(NotificationsHelper.StoreExpiredDeviceRegistrationsKey);
            if (!string.IsNullOrEmpty(deviceRegistrationsListString))
            {
                ExpiredDeviceRegistrationList deviceRegistrationList =
                    ExpiredDeviceRegistrationList.Deserialize(deviceRegistrationsListString);
                // The head is only peeked. It stays queued until the server call returns non-null,
                // so a failed or throwing call leaves it for the next intent.
                DeviceRegistration oldestDeviceRegistration = deviceRegistrationList.Peek();
                if (oldestDeviceRegistration != null)
                {
                    // Built from the stored, encrypted form and read back as DecryptedContent.
                    // This is the reverse of the false flag and EncryptedContent pair used when
                    // queuing.
                    var registrationIdSensitiveString =
                        new SensitiveString(oldestDeviceRegistration.RegistrationId, true);

                    if (await MobileFrontEndProxy.DeleteDeviceRegistrationAsync(registrationIdSensitiveString
                        .DecryptedContent) != null)
                    {
                        // Removes the very object Peek returned, by reference, then saves the
                        // shortened queue.
                        deviceRegistrationList.Dequeue(oldestDeviceRegistration);

                        PersistentStore.Save(NotificationsHelper.StoreExpiredDeviceRegistrationsKey,
                            deviceRegistrationList.Serialize());
                    }
                }
            }
        }


        private void DeleteDeviceRegistration(string expiredRegistrationId)
        {
            if (!string.IsNullOrEmpty(expiredRegistrationId))
            {
                var deviceRegistrationsListString =
                    PersistentStore.Load<string>(NotificationsHelper.StoreExpiredDeviceRegistrationsKey);
                
                try
                {
                    // A missing or empty stored string starts a new queue. A stored string that
                    // fails to parse throws, the catch logs it, and this id is not saved.
                    var deviceRegistrationList = string.IsNullOrEmpty(deviceRegistrationsListString)
                        ? new ExpiredDeviceRegistrationList()
                        : ExpiredDeviceRegistrationList.Deserialize(deviceRegistrationsListString);

                    var regIdSensitiveString = new SensitiveString(expiredRegistrationId,false);
                    deviceRegistrationList.Enqueue(new DeviceRegistration{RegistrationId = regIdSensitiveString.EncryptedContent});

                    PersistentStore.Save(NotificationsHelper.StoreExpiredDeviceRegistrationsKey,
                        deviceRegistrationList.Serialize());
                }
                catch (Exception ex)
                {
                    Logger.TraceError(
                        "DeviceRegistrationManagerService: DeleteDeviceRegistration encountered an error while deserializing persisted Expired DeviceRegistration List\r\n" +
                        ex.ToString());
                }
            }
        }
    }
}
