/*
 * Carries the identifier of a device that has been deleted; Guard rejects a null or empty
 * identifier before it is stored.
 */
using System;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class DeviceDeletedNotification
    {
        public string DeviceId  { get; private set; }

        public DeviceDeletedNotification(string deviceId)
        {
            Guard.ArgumentNotNullOrEmptyString(deviceId, "deviceId");

            DeviceId = deviceId;
        }
    }
}
