using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lantedor.Mobile.Common
{
    public enum MobileDeviceType
    {
        /// <summary>
        /// Values are numbered by position from 0, so inserting one renumbers every value after it.
        /// </summary>
        Undefined,
        BlackBerry,
        iOS,
        Apple,
        Android,
        WindowsPhone8,
        Windows8
    }

    /// <summary>The application sending the requests (the softwareversion apptype attribute).</summary>
    public enum MobileAppType
    {
        SecurityCenter = 0,
        Sollarel = 1
    }

    /// <summary>The notifications a device asked for (the pushnotificationtypes element, a bit mask).</summary>
    [Flags]
    public enum PushNotificationTypes
    {
        /// <summary>
        /// The values are powers of two so they combine: MissedAlarms | Allow is 3.
        /// </summary>
        None = 0,
        MissedAlarms = 1,
        Allow = 2
    }

    /// <summary>A mobile device as it logged on.</summary>
    [Serializable]
    public class DeviceInfo
    {
        public DeviceInfo(string id, MobileDeviceType deviceType, MobileAppType appType, string model, string token, string osVersion, string softwareVersion)
        {
            Id = id;
            DeviceType = deviceType;
            AppType = appType;
            Model = model;
            Token = token;
            OSVersion = osVersion;
            SoftwareVersion = softwareVersion;
            // Name and PhoneNumber start empty, not null.
            Name = string.Empty;
            PhoneNumber = string.Empty;
        }

        /// <summary>
        /// Copies every property. A property added to the class must be copied here too, or copies
        /// lose it.
        /// </summary>
        public DeviceInfo(DeviceInfo other)
            : this(other.Id, other.DeviceType, other.AppType, other.Model, other.Token, other.OSVersion, other.SoftwareVersion)
        {
            Name = other.Name;
            PhoneNumber = other.PhoneNumber;
            PushNotificationTypes = other.PushNotificationTypes;
            LastUserName = other.LastUserName;
            UserId = other.UserId;
            SecurityCenterUnitId = other.SecurityCenterUnitId;
            IsBanned = other.IsBanned;
            LastNotification = other.LastNotification;
        }

        public string Id { get; private set; }
        public MobileDeviceType DeviceType { get; set; }
        public MobileAppType AppType { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string OSVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public PushNotificationTypes PushNotificationTypes { get; set; }
        public string PhoneNumber { get; set; }
        public string LastUserName { get; set; }
        public Guid UserId { get; set; }
        /// <summary>The Security Center unit that receives the videos this device uploads (empty for none).</summary>
        public Guid SecurityCenterUnitId { get; set; }
        public bool IsBanned { get; set; }
        /// <summary>
        /// DateTime.MinValue until set.
        /// </summary>
        public DateTime LastNotification { get; set; }

        /// <summary>The software version's parts, e.g. "3.1.2" gives {3, 1, 2}; a part that is not a number counts as 0.</summary>
        public int[] GetSoftwareVersionAsIntegers()
        {
            var parts = new List<int>();
            // A null version is read as empty, whose single empty part counts as 0, so null gives
            // {0, 0}.
            foreach (string part in (SoftwareVersion ?? string.Empty).Split('.'))
            {
                int value;
                // Uses the invariant culture. Leading or trailing spaces and a sign are accepted,
                // so " 4" gives 4 and "2b" gives 0.
                parts.Add(int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0);
            }
            // At least two parts are returned, so [0] and [1] can always be read: "3" gives {3,
            // 0}. Longer versions keep all their parts.
            while (parts.Count < 2)
            {
                parts.Add(0);
            }
            return parts.ToArray();
        }

        public override string ToString()
        {
            // An empty Name leaves a trailing space.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Id, DeviceType, Model, Name);
        }
    }

    /// <summary>An HTTP error answered to a client, for the security log.</summary>
    [Serializable]
    public class HttpErrorInfo
    {
        public HttpErrorInfo(DateTime time, int statusCode, string source, string target)
        {
            Time = time;
            StatusCode = statusCode;
            Source = source;
            Target = target;
        }

        public DateTime Time { get; private set; }
        public int StatusCode { get; private set; }
        public string Source { get; private set; }
        public string Target { get; private set; }
    }

    /// <summary>A logon refused, for the security log.</summary>
    [Serializable]
    public class InvalidCredentialInfo
    {
        public InvalidCredentialInfo(DateTime time, string user, string source, string target)
        {
            Time = time;
            User = user;
            Source = source;
            Target = target;
        }

        public DateTime Time { get; private set; }
        public string User { get; private set; }
        public string Source { get; private set; }
        public string Target { get; private set; }
    }
}

namespace Lantedor.Mobile
{
    /// <summary>A notification sent to an Android device.</summary>
    [Serializable]
    public class AndroidPushMessage
    {
        public virtual string Payload { get; set; }

        public string CollapseKey { get; set; }
    }

}
