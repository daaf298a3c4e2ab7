/*
 * Receives in-app broadcasts carrying a notification Bundle and routes it by login state and by
 * whether an interruption handler is attached. Logged out with no handler, it opens the login
 * page. Logged in with a handler, it hands the bundle to the handler. Logged in without a handler,
 * it opens the logical view page. Each activity launch carries the bundle as an intent extra.
 * Logged out with a handler attached, nothing happens.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    /// <summary>
    /// Not exported, so only broadcasts from inside the app arrive; the priority matters only for
    /// ordered broadcasts.
    /// </summary>
    [BroadcastReceiverAttribute(Exported = false, Enabled = true)]
    [IntentFilterAttribute(new[] { "lantedor.mobile.notification" }, Priority = 1)]
    public class NotificationsReceiver : BroadcastReceiver
    {
        IBroadcastInterruptionHandler m_interruptionHandler;

        // The parameterless form lets Android create the receiver itself; such instances have no
        // handler and always take an activity-launching branch.
        public NotificationsReceiver()
        {
            m_interruptionHandler = null;
        }

        public NotificationsReceiver(IBroadcastInterruptionHandler interruptionHandler)
        {
            m_interruptionHandler = interruptionHandler;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // A missing "notification" extra yields null, which HandleNotification ignores.
            Bundle notificationData = intent.GetBundleExtra("notification");

            HandleNotification(notificationData, context);
        }

        // After this call, broadcasts received while logged in open the logical view page instead
        // of going to the handler.
        public void TurnOffNotificationHandler()
        {
            m_interruptionHandler = null;
        }

        private void HandleNotification(Bundle notificationData, Context context)
        {
            if (notificationData != null)
            {
                // Camera guid and account id are read only for logging; routing does not use them.
                Guid cameraGuid = Guid.Empty;
                if (NotificationsHelper.GetCameraMotionCameraGuid(notificationData, out cameraGuid))
                    Logger.TraceInformation("Handle Notification click cameraGuid:{0}", cameraGuid);

                int accountId = 0;
                if (NotificationsHelper.GetCameraMotionAccountId(notificationData, out accountId))
                    Logger.TraceInformation("Handle Notification click accountId:{0}", accountId);

                var authProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();

                if (authProvider.CurrentSollarelCredentials == null && m_interruptionHandler == null)
                {
                    ICommonViewsProvider viewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                    var intent = new Intent(context, viewProvider.LoginPageType);
                    // NewTask is needed because a receiver's context is not an activity; ClearTop
                    // drops activities above an existing instance of the target.
                    intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                    intent.PutExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.NotificationBundle), notificationData);
                    context.StartActivity(intent);
                }
                else if (m_interruptionHandler != null && authProvider.CurrentSollarelCredentials != null)
                {
                    m_interruptionHandler.HandleNotificationInterruption(notificationData);
                }
                else if (m_interruptionHandler == null && authProvider.CurrentSollarelCredentials != null)//authenticated and not interrupted
                {
                    ICommonViewsProvider viewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                    var intent = new Intent(context, viewProvider.LogicalViewPageType);
                    intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                    intent.PutExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.NotificationBundle), notificationData);
                    context.StartActivity(intent);
                }
            }
        }
    }
}
