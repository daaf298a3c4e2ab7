using System;

namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// General method to hold a tuple of token and uninstall time.
    /// </summary>
    public class LantedorFeedbackTuple       
    {
        public string DeviceToken { get; private set; }
        public DateTime UninstallTime { get; private set; }

        /// <summary>
        /// Nothing is validated. A null token or a default time is stored as given.
        /// </summary>
        public LantedorFeedbackTuple(string token, DateTime uninstallTime)
        {
            UninstallTime = uninstallTime;
            DeviceToken = token;
        }
    }
}
