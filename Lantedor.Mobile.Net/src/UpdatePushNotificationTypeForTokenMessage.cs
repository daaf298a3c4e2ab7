/*
 * Pairs a device token with a PushNotificationTypes value. The constructor stores both without
 * checks, so a null token is kept as given.
 */
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Net
{
    public class UpdatePushNotificationTypeForTokenMessage 
    {
        public string DeviceToken
        {
            get;
            private set;
        }

        public PushNotificationTypes PushNotificationTypes
        {
            get;
            private set;
        }

        public UpdatePushNotificationTypeForTokenMessage(string deviceToken, PushNotificationTypes types)
        {
            DeviceToken = deviceToken;
            PushNotificationTypes = types;
        }
    }
}
