/*
 * Serializable data-contract setting with one default-overview flag, off for a new instance, and a
 * Clone that copies it.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.iOS.Universal
{
    [DataContract]
    public class LiveOverviewSetting
    {
        [DataMember]
        public bool IsDefaultOverviewEnabled { get; set; }

        public LiveOverviewSetting()
        {
            IsDefaultOverviewEnabled = false;
        }

        /// <summary>
        /// Returns a separate instance, so changing the copy leaves this one unchanged.
        /// </summary>
        public LiveOverviewSetting Clone()
        {
            var isDefaultOverviewEnabled = IsDefaultOverviewEnabled;
            return new LiveOverviewSetting
            {
                IsDefaultOverviewEnabled = isDefaultOverviewEnabled
            };
        }
    }
}
