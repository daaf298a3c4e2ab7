/*
 * Represents one push registration id as an XML DeviceRegistration element with a RegistrationId
 * child. The expired-registration queue stores it in that form.
 */
using System.Xml.Serialization;
using Android.OS;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Security;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    [XmlRootAttribute("DeviceRegistration", IsNullable = false)]
    public class DeviceRegistration
    {
        [XmlElement("RegistrationId")]
        public string RegistrationId { get; set; }

        public DeviceRegistration()
        {
            // Starts as an empty string, not null, so a new instance always serializes a
            // RegistrationId element.
            RegistrationId = string.Empty;
        }
    }
}
