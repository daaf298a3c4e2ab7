/*
 * Carries the identifier of a device to unban; Guard rejects a null or empty identifier before it
 * is stored.
 */
using System;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public class UnbanDeviceNotification
    {
        public string DeviceId { get; private set; }

        public UnbanDeviceNotification(string deviceId)
        {

            Guard.ArgumentNotNullOrEmptyString(deviceId, "deviceId");

            this.DeviceId = deviceId;
        }
    }
}
