/*
 * A parameterless request typed by ActionMessage with a DeviceInfo array result and
 * MobileStoreException. It carries no data, and it logs a fixed string.
 */
using System;

using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

using Microsoft.Ccr.Core;


namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class GetDevicesAction : ActionMessage<DeviceInfo[], MobileStoreException>
    {
        #region Fields

        internal const string LogStringFormat = "GetDevicesAction";

        #endregion

        public GetDevicesAction()
        {
        }

        protected override string ToLogString()
        {
            return LogStringFormat;
        }
    }
}
