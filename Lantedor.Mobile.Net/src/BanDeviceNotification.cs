/*
 * Carries the identifier of a device to ban; the constructor uses Guard to reject a null or empty
 * identifier before storing it.
 */
using System;

namespace Lantedor.Mobile.Net
{
    [Serializable]
    public class BanDeviceNotification
    {
        public string DeviceId { get; private set; }

        public BanDeviceNotification(string deviceId)
        {
           
           Guard.ArgumentNotNullOrEmptyString(deviceId,"deviceId");

            this.DeviceId = deviceId;
        }
    }
}
