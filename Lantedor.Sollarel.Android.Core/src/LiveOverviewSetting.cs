/*
 * Holds one serializable flag for whether the default live overview is enabled, stored under a
 * fixed key. The flag starts disabled.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using Lantedor.Mobile.Core.Data;
    using System.Runtime.Serialization; // This namespace is the primary namespace for DataMember, DataContract attribute    

    [DataContract]
    public class LiveOverviewSetting
    {
        public static readonly string StoreKey = "DefaultOverviewSetting";

        public LiveOverviewSetting()
        {
            this.IsDefaultOverviewEnabled = false;
        }


        [DataMember]
        public bool IsDefaultOverviewEnabled { get; set; }
        
        /// <summary>
        /// Copies the flag into a new instance, so edits to the clone leave the original unchanged.
        /// </summary>
        public LiveOverviewSetting Clone()
        {
            bool isDefaultOverviewEnabled = this.IsDefaultOverviewEnabled;
            
            return new LiveOverviewSetting()
            {
                IsDefaultOverviewEnabled = isDefaultOverviewEnabled,
            };
        }
    }
}
