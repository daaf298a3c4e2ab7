/*
 * Obtains a Firebase registration token inside a JobIntentService and routes it. EnqueueWork
 * schedules the job under a fixed job id. OnHandleWork chooses the development or regular sender
 * id from the stored dev-use flag and requests the token. The token then goes back through a
 * ResultReceiver passed in the intent or, when there is no receiver and Sollarel credentials
 * exist, to the server through the device registration helper. Failures at each stage are logged
 * rather than thrown.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;
using Android.OS;
using Android.Support.V4.App;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using System;
using DependencyAttribute = Lantedor.Mobile.Core.IoC.DependencyAttribute;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Exported = false)]
    public class NotificationRegistrationService : JobIntentService
    {
        /// <summary>
        /// All work for this service is enqueued under this single job id, as JobIntentService
        /// expects one constant id per service class.
        /// </summary>
        private static int MY_JOB_ID = 1000;

        [Dependency]
        private IDeviceRegistrationHelper DeviceRegistrationHelper { get; set; }

        [Dependency]
        private IPersistentStore PersistentStore { get; set; }

        [Dependency]
        private ISollarelAuthenticationProvider SollarelAuthenticationProvider { get; set; }

        [Dependency]
        private IWhiteLabelProvider WhiteLabelProvider { get; set; }
        
        public NotificationRegistrationService()
        {
            this.ResolveAllDependencies();
        }

        public static void EnqueueWork(Context context, Intent work)
        {
            Java.Lang.Class cls = Java.Lang.Class.FromType(typeof(NotificationRegistrationService));

            try
            {
                // A failure to enqueue is logged and swallowed, so the caller gets no sign that
                // the work did not start.
                JobIntentService.EnqueueWork(context, cls, MY_JOB_ID, work);
            }
            catch (System.Exception ex)
            {
                Logger.TraceError("NotificationRegistrationService: Failed to start and get a registration token\r\n" + ex.ToString());
            }
        }

        protected override void OnHandleWork(Intent intent)
        {
            try
            {
                Logger.TraceInformation("RegistrationIntentService, Calling InstanceID.GetToken");
                // A receiver in the intent marks a debug-mode request: the token goes back to it
                // and is not sent to the server.
                var debugModeReceiverResult = (ResultReceiver)intent.GetParcelableExtra(NotificationsHelper.IntentResultDebugModeReceiverKey);
                FirebaseInstanceId instanceId = FirebaseInstanceId.Instance;

                //Get registration Id for push notifications
                bool debugModeEnabled = PersistentStore.Load<bool>(NotificationsHelper.StoreDevUseKey);
                string senderKey = WhiteLabelProvider.Constants.SenderId;
                // When the stored flag is set, the token is requested for the development sender
                // id.
                if (debugModeEnabled)
                {
                    senderKey = WhiteLabelProvider.Constants.SenderIdDev;
                }

                // This call blocks, which OnHandleWork can afford because JobIntentService runs it
                // on a background thread.
                string registrationToken = instanceId.GetToken(senderKey, "FCM");

                if (debugModeReceiverResult != null)
                {
                    Bundle result = new Bundle();
                    result.PutString("result", registrationToken);
                    debugModeReceiverResult.Send(Result.Ok, result);
                }
                else if ((SollarelAuthenticationProvider.CurrentSollarelCredentials != null))
                {
                    // Runs only when no receiver was passed and credentials exist. Otherwise the
                    // token is dropped.
                    SendRegistrationToServer(registrationToken);
                }

            }
            catch (System.Exception ex)
            {
                Logger.TraceError("NotificationRegistrationService: Failed to get a registration token\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Async void, so OnHandleWork does not wait for the server call, and a false result is
        /// only logged. A null or empty token is ignored.
        /// </summary>
        async void SendRegistrationToServer(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                // Register
                if (!await DeviceRegistrationHelper.CreateUpdateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android, token))
                {
                    Logger.TraceError("NotificationRegistrationService: Unable to register device for push notifications");
                }
            }
        }
    }
}
