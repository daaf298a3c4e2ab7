using System;

namespace Lantedor.Mobile.Common
{
    /// <summary>A push token the feedback service reported dead, with the time it did.</summary>
    [Serializable]
    public class InvalidToken
    {
        public InvalidToken(string deviceToken, DateTime time)
        {
            DeviceToken = deviceToken;
            Time = time;
        }

        public string DeviceToken { get; private set; }
        public DateTime Time { get; private set; }
    }

    /// <summary>A system whose devices get pushes through this server.</summary>
    [Serializable]
    public class CustomerInfo
    {
        public CustomerInfo(string systemId)
        {
            SystemId = systemId;
        }

        public string SystemId { get; private set; }
    }
}

namespace Lantedor.Mobile.Security
{
    /// <summary>A notification for an Apple device (the "aps" part of the APNs payload).</summary>
    [Serializable]
    public class ApplePushMessage
    {
        public string Alert { get; set; }
        public string Sound { get; set; }
        public string Category { get; set; }
    }

    /// <summary>An Apple notification with the server's own values, sent together in the payload.</summary>
    [Serializable]
    public class ApplePushMessageWrapper<T> where T : ApplePushMessage
    {
        public ApplePushMessageWrapper(T message)
        {
            Message = message;
        }

        public T Message { get; private set; }

        public System.Collections.Generic.Dictionary<string, string> CustomValues { get; } = new System.Collections.Generic.Dictionary<string, string>();
    }
}
