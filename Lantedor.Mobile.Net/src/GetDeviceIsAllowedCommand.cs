using System;

using Lantedor.Mobile.Common.Ccr;


namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// A CommandMessage with a bool result that carries one device identifier, checked at
    /// construction.
    /// </summary>
    [Serializable]
    public class GetDeviceIsAllowedCommand : CommandMessage<bool>
    {
        #region Fields
        internal const string LogStringFormat = "GetDeviceIsAllowedCommand";
        #endregion

        public string DeviceId { get; private set; }

        public GetDeviceIsAllowedCommand(string id)
        {
            // An empty string is also rejected, but it raises ArgumentNullException rather than
            // ArgumentException.
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            this.DeviceId = id;
        }

        /// <summary>
        /// DeviceId is left out of the log text, so log lines for different devices look the same.
        /// </summary>
        protected override string ToLogString()
        {
            return LogStringFormat;
        }
    }
}
