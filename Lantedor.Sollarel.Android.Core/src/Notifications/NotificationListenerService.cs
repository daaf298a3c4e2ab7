/*
 * Receives Firebase data messages and turns them into system notifications. A message is shown
 * only when its action type parses and is not unknown, a user is logged in according to the
 * persistent store, and its data converts to a Bundle that passes validation; each rejection is
 * logged as a warning. Each notification takes its id from a static counter that OnCreate restores
 * from the store, that is saved after every use and that wraps to 1 at int.MaxValue. Tapping a
 * notification opens LoginActivity with the Bundle under the "notification" extra.
 */
using System.Text;
using Android.OS;
using Android.Util;
using Lantedor.Mobile.Core;
using Firebase.Messaging;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Data;
using Lantedor.Sollarel.Mobile.Core.Common;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Sollarel.Mobile.Core;
using DependencyAttribute = Lantedor.Mobile.Core.IoC.DependencyAttribute;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NotificationListenerService : FirebaseMessagingService
    {
        // Every notification is posted under this one tag, so the id alone tells them apart, and
        // posting a reused id replaces the earlier notification.
        private static readonly string NotificationTag = "SollarelAppTag";

        // Static, so one sequence serves every instance in the process. It starts at 1 until
        // OnCreate loads the stored value.
        private static int m_notificationId = 1;

        [Dependency]
        private IPersistentStore PersistentStore { get; set; }

        [Dependency]
        private IWhiteLabelProvider WhiteLabelProvider { get; set; }

        [Dependency]
        private INotificationChannelManager NotificationChannelManager { get; set; }

        public NotificationListenerService()
        {
            this.ResolveAllDependencies();
        }

        public override void OnCreate()
        {
            base.OnCreate();

            int notificationIdCounter = NotificationsHelper.GetCurrentNotificationIdCounter(PersistentStore);
            // A stored counter of 0 is mapped to 1, so ids never start at 0.
            if (notificationIdCounter == 0)
            {
                m_notificationId = 1;
            }
            else
            {
                m_notificationId = notificationIdCounter;
            }
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data != null)
            {
                NotificationActionType actionType;
                if (NotificationsHelper.GetNotificationActionType(message.Data, out actionType))
                {
                    bool handleMessage = true;
                    // Unknown types return here, before the login check or any conversion.
                    if (actionType == NotificationActionType.unknown)
                    {
                        handleMessage = false;
                        Logger.TraceWarning("NotificationListenerService : Notification has an unknown type and is not handled");
                        return;
                    }

                    if (handleMessage && NotificationsHelper.IsUserLoggedIn(PersistentStore))
                    {
                        Logger.TraceInformation("NotificationListenerService: SendNotification");
                        Bundle bundle;
                        // The action type guides how the data is mapped into the Bundle. A false
                        // result means the data could not be mapped.
                        if (NotificationsHelper.ConvertNotificationDataToBundle(message.Data, actionType, out bundle))
                        {
                            if (NotificationsHelper.ValidateNotificationData(bundle))
                            {
                                SendNotification(bundle);
                            }
                            else
                            {
                                Logger.TraceWarning("NotificationListenerService: Notification has one onre invalid parameters and was not handled");
                            }
                        }
                        else
                        {
                            Logger.TraceWarning("NotificationListenerService: Notification could not be deserialized and was not handled");
                        }
                    }
                    else
                    {
                        Logger.TraceWarning("NotificationListenerService: Notification can not be handled because user is not logged in");
                    }
                }
                else
                {
                    Logger.TraceWarning("NotificationListenerService: Notification could not be processed and was not handled");
                }
            }
            else
            {
                Logger.TraceWarning("NotificationListenerService: Notification data is empty");
            }

        }

        // Returns the current counter and advances it; with the counter at 7 it returns 7 and
        // saves 8. When it hands out int.MaxValue, the unchecked increment has wrapped the field
        // to int.MinValue, so the field is reset to 1 before it is saved.
        public int GetNewNotificationId()
        {
            int newId = m_notificationId++;
            Logger.TraceWarning("NotificationListenerService NotificationId: {0}", new object[]
        {
        newId.ToString()
        });
            if (newId == int.MaxValue)
            {
                m_notificationId = 1;
            }

            // Saved on every call, so a later OnCreate resumes from here rather than reusing ids.
            NotificationsHelper.SaveCurrentNotificationIdCounter(PersistentStore, m_notificationId);

            return newId;
        }

        private void SendNotification(Bundle message)
        {
            // SingleTop lets a LoginActivity already at the top of the task receive this intent
            // instead of having a new one stacked on it.
            var intent = new Intent(this, typeof(LoginActivity));
            intent.PutExtra("notification", message);
            intent.AddFlags(ActivityFlags.IncludeStoppedPackages | ActivityFlags.SingleTop);
            intent.SetPackage(PackageName);

            // The notification id doubles as the PendingIntent request code. Distinct request
            // codes keep each notification's PendingIntent, and its extras, separate instead of
            // sharing one.
            int notificationId = GetNewNotificationId();

            // From API level S onward a PendingIntent has to declare its mutability, so Immutable
            // is used there. Older versions use OneShot, which lets the intent fire once.
            PendingIntentFlags flags = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? PendingIntentFlags.Immutable
                : PendingIntentFlags.OneShot;

            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, flags);

            // Reads the Title and Message keys from the converted Bundle. A missing key gives null
            // text.
            string title = message.GetString("Title");
            string body = message.GetString("Message");
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);

            // BigTextStyle lets a long body expand beyond the collapsed single line.
            var bigTextStyle = new Notification.BigTextStyle();
            bigTextStyle.BigText(body);

            Notification.Builder notificationBuilder;
            // From API level O onward a notification needs a channel, so this builder names the
            // primary channel. Older versions use the constructor without a channel, and the
            // content is otherwise the same.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationBuilder = new Notification.Builder(this, NotificationsHelper.PrimaryChannel)
                    .SetSmallIcon(WhiteLabelProvider.Drawables.NotificationLogoId)
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetStyle(bigTextStyle)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent);

                notificationManager.Notify(NotificationTag, notificationId, notificationBuilder.Build());
            }
            else
            {
                notificationBuilder = new Notification.Builder(this)
                    .SetSmallIcon(WhiteLabelProvider.Drawables.NotificationLogoId)
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetStyle(bigTextStyle)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent);

                notificationManager.Notify(NotificationTag, notificationId, notificationBuilder.Build());
            }
        }
    }
}
