/*
 * Serializable data-contract setting with one SSL flag, false until set since no constructor
 * assigns it, and a Clone that copies it.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.iOS.Universal
{
    [DataContract]
    public class SslSetting
    {
        [DataMember]
        public bool IsSslEnabled { get; set; }

        public SslSetting Clone()
        {
            var isSslEnabled = IsSslEnabled;
            return new SslSetting
            {
                IsSslEnabled = isSslEnabled
            };
        }
    }
}
