/*
 * Serializable data-contract setting with one flag for showing entity names by default, off for a
 * new instance, and a Clone that copies it.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.iOS.Universal
{
    [DataContract]
    public class ShowEntityNamesSetting
    {
        [DataMember]
        public bool IsDefaultShowEntityNamesEnabled { get; set; }

        public ShowEntityNamesSetting()
        {
            IsDefaultShowEntityNamesEnabled = false;
        }

        /// <summary>
        /// Returns a separate instance, so changing the copy leaves this one unchanged.
        /// </summary>
        public ShowEntityNamesSetting Clone()
        {
            var isShowEntityNamesEnabled = IsDefaultShowEntityNamesEnabled;
            return new ShowEntityNamesSetting
            {
                IsDefaultShowEntityNamesEnabled = isShowEntityNamesEnabled
            };
        }
    }
}
