/*
 * Whenever Firebase reports a refreshed instance-ID token, hands device registration to
 * NotificationRegistrationService through its EnqueueWork queue.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;
using Lantedor.Sollarel.Android.Core.Notifications;

namespace Lantedor.Sollarel.Android.Core
{
	[Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class TokenManagerService : FirebaseInstanceIdService
	{
		public override void OnTokenRefresh()
		{
			Intent intent = new Intent(this, typeof(NotificationRegistrationService));
			NotificationRegistrationService.EnqueueWork(this, intent);
		}
	}
}
