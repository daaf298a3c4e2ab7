/*
 * A parameterless request, typed by ActionMessage with a DeviceInfo array result and
 * MobileStoreException. It carries no data, so its type alone tells the handler what to do.
 */
using System;

using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

using Microsoft.Ccr.Core;


namespace Lantedor.Mobile.Net
{
    [Serializable]
    public sealed class GetAllDevicesAction : ActionMessage<DeviceInfo[], MobileStoreException>
    {
        #region Fields

        internal const string LogStringFormat = "GetAllDevicesAction";

        #endregion

        public GetAllDevicesAction()
        {
        }

        /// <summary>
        /// There are no fields to include, so the log text is the fixed string.
        /// </summary>
        protected override string ToLogString()
        {
            return LogStringFormat;
        }
    }
}
