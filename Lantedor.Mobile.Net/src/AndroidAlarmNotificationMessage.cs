namespace Lantedor.Mobile.Net
{
    using System;
    using System.Globalization;
    using System.Security;
    using System.Web;

    /// <summary>
    /// Class used to send a notification to android's device.
    /// </summary>
    public class AndroidAlarmNotificationMessage : AndroidPushMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidAlarmNotificationMessage"/> class.
        /// </summary>
        public AndroidAlarmNotificationMessage()
        {
        }

        /// <summary>
        /// Names longer than this are cut so the result, including the three-character ellipsis, is
        /// exactly this many characters.
        /// </summary>
        private const int MaxAllowedAlarmNameLength = 20;

        /// <summary>
        /// Gets or sets the alarm guid which triggered this notification.
        /// </summary>
        public Guid AlarmGuid { get; set; }

        /// <summary>
        /// Gets or sets the instance ID for this alarm notification.
        /// </summary>
        public int InstanceId { get; set; }

        /// <summary>
        /// Gets or sets the alarm's display name.
        /// </summary>
        public string AlarmName { get; set; }

        /// <summary>
        /// Gets or sets the number that will be seen by the device on the icon.
        /// </summary>
        public int Badge { get; set; }

        /// <summary>
        /// Gets or sets the sound to be played by the device.
        /// </summary>
        public string SoundFile { get; set; }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        public override string Payload
        {
            get
            {
                // Each value is XML-escaped first so quotes or angle brackets in the name cannot
                // break the attribute, then the whole element is URL-encoded; the order matters,
                // since escaping after encoding would not protect the markup.
                base.Payload = HttpUtility.UrlEncode(string.Format(
                    CultureInfo.InvariantCulture,
                    "<alarm name=\"{0}\" badge=\"{1}\" sound=\"{2}\" />",
                    SecurityElement.Escape(AlarmName),
                    SecurityElement.Escape(Badge.ToString(CultureInfo.InvariantCulture)),
                    SecurityElement.Escape(SoundFile)));
                // The payload is rebuilt on every read, so changes to the name, badge or sound are
                // reflected without any explicit refresh.
                return base.Payload;
            }
        }

        /// <summary>
        /// This truncate an alarm title if it's too long to be sent by Android.
        /// </summary>
        /// <param name="value">Value to truncate.</param>
        /// <returns>Truncated value.</returns>
        internal static string TruncateAlarmName(string value)
        {
            // Throws on a null value; callers must pass a non-null name.
            if (value.Length > MaxAllowedAlarmNameLength)
            {
                // Example: a 25-character name keeps its first 17 characters plus "...", giving 20
                // in total.
                return value.Substring(0, MaxAllowedAlarmNameLength - 3) + @"...";
            }
            return value;
        }
    }
}
