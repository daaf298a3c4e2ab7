/*
 * Carries the identifier of a device that has been banned; Guard rejects a null or empty
 * identifier before it is stored.
 */
using System;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class DeviceBannedNotification
    {
        public string DeviceId { get; private set; }

        public DeviceBannedNotification(string deviceId)
        {
            Guard.ArgumentNotNullOrEmptyString(deviceId, "deviceId");

            this.DeviceId = deviceId;
        }
    }
}
