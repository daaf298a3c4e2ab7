/*
 * Asks for one device to be deleted by its identifier, as an ActionMessage typed with a bool
 * result and MobileStoreException. The identifier is checked once at construction and then only
 * read, including by ToLogString.
 */
using System;
using System.Globalization;

using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

using Microsoft.Ccr.Core;


namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class DeleteDeviceAction : ActionMessage<bool, MobileStoreException>
    {
        #region Fields

        /// <summary>
        /// ToLogString fills {0} with DeviceId using the invariant culture, so the log text does
        /// not change with the machine's locale.
        /// </summary>
        internal const string LogStringFormat = "DeleteDeviceAction for device ID {0}";

        #endregion

        public string DeviceId { get; private set; }

        public DeleteDeviceAction(string deviceId)
        {
            Guard.ArgumentNotNullOrEmptyString(deviceId, "deviceId");

            DeviceId = deviceId;
        }

        protected override string ToLogString()
        {
            return String.Format(CultureInfo.InvariantCulture, LogStringFormat, DeviceId);
        }
    }
}
