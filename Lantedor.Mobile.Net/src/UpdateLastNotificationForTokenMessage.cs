/*
 * Pairs a device token with a time. Neither value is checked, so a null token is stored as given.
 */
using System;
using Microsoft.Ccr.Core;

namespace Lantedor.Mobile.Net
{
    public class UpdateLastNotificationForTokenMessage
    {
        public string DeviceToken
        {
            get;
            private set;
        }

        public DateTime When
        {
            get;
            private set;
        }

        /// <summary>
        /// The arguments are stored as they are; nothing converts or validates the time.
        /// </summary>
        public UpdateLastNotificationForTokenMessage(string deviceToken, DateTime date)
        {
            DeviceToken = deviceToken;
            When = date;
        }
    }
}
