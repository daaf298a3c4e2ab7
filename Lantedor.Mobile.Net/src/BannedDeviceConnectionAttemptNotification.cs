/*
 * Carries the identifier of a banned device that tried to connect; Guard rejects a null or empty
 * identifier before it is stored.
 */
using System;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public class BannedDeviceConnectionAttemptNotification
    {
        public string DeviceId { get; private set; }

        public BannedDeviceConnectionAttemptNotification(string deviceId)
        {
           


            Guard.ArgumentNotNullOrEmptyString(deviceId,"deviceId");

            this.DeviceId = deviceId;
        }
    }
}
