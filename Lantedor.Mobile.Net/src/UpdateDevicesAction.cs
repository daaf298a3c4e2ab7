/*
 * An ActionMessage with a bool result and MobileStoreException that carries a list of DeviceInfo
 * to update, plus a flag that callers may set after construction. The constructor requires a
 * non-null list, which can be empty. ToLogString reports the list's count and the flag, not the
 * devices themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Lantedor.Diagnostics;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;

using Microsoft.Ccr.Core;


namespace Lantedor.Mobile.Net
{
    public class UpdateDevicesAction : ActionMessage<bool, MobileStoreException>
    {
        #region Fields

        /// <summary>
        /// {0} is the number of entries in DeviceInfoList and {1} is the flag, written as True or
        /// False.
        /// </summary>
        internal const string LogStringFormat = "UpdateDevicesAction DeviceInfosCount: {0}, UpdateSecurityCenterUnitId {1}";

        #endregion

        public IList<DeviceInfo> DeviceInfoList { get; private set; }

        /// <summary>
        /// Unlike the list, this has a public setter, so it can be set after construction; it is
        /// false until then.
        /// </summary>
        public bool UpdateSecurityCenterUnitId { get; set; }

        public UpdateDevicesAction(IList<DeviceInfo> deviceInfos)
        {
            if (deviceInfos == null)
            {
                throw new ArgumentNullException("deviceInfos");
            }

            // Keeps the caller's list itself, so later changes the caller makes to that list are
            // seen here.
            this.DeviceInfoList = deviceInfos;
        }

        protected override string ToLogString()
        {
            // For example, three devices with the flag set log as "UpdateDevicesAction
            // DeviceInfosCount: 3, UpdateSecurityCenterUnitId True".
            return String.Format(CultureInfo.InvariantCulture, LogStringFormat, DeviceInfoList.Count, this.UpdateSecurityCenterUnitId);
        }
    }
}
