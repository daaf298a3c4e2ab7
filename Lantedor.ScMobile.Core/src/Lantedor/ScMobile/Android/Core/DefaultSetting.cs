/*
 * Serializable data-contract setting with one default-overview flag, which a new instance leaves
 * off.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Android.Core
{
    [DataContract]
    public class DefaultSetting
    {
        [DataMember]
        public bool IsDefaultOverviewEnabled { get; set; }

        public DefaultSetting()
        {
            IsDefaultOverviewEnabled = false;
        }
    }
}
