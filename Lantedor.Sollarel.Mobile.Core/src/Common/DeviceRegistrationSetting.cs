using System.Runtime.Serialization;
using Lantedor.Mobile.Core.Security;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    ///  Class to hold the current registration id, push key and platform for this device.
    /// </summary>
    [DataContract]
    public class DeviceRegistrationSetting
    {
        /// <summary>
        /// Key used to store this object in a persistent store.
        /// </summary>
          public static readonly string StoreKey = "DeviceRegistrationSetting";

        /// <summary>
        /// Both values are held as SensitiveString; only the encrypted forms are data members, so
        /// plain values are never serialized.
        /// </summary>
        private  SensitiveString m_encryptedId;
        private SensitiveString m_encryptedPushChannel;

        /// <summary>
        /// Data member for unencrypted DeviceRegistrationId, this is not exported in DataContract.
        /// </summary>
        public string DeviceRegistrationId
        {
            // Unset values read as an empty string, never null.
            get => m_encryptedId != null ? m_encryptedId.DecryptedContent : string.Empty;
            set => m_encryptedId = new SensitiveString(value, false);
        }

        /// <summary>
        /// Data member for encrypted DeviceRegistrationId.
        /// </summary>
        [DataMember]
        public string EncryptedDeviceRegistrationId
        {
            get => m_encryptedId != null ? m_encryptedId.EncryptedContent : string.Empty;
            // The setter takes already-encrypted content, as on deserialization, while
            // DeviceRegistrationId takes plain text; both write the same field.
            set => m_encryptedId = new SensitiveString(value, true);
        }

        /// <summary>
        /// Data Member for encrypted PushChannel.
        /// </summary>
        [DataMember]
        public string EncryptedPushChannel
        {
            get => m_encryptedPushChannel != null ? m_encryptedPushChannel.EncryptedContent : string.Empty;
            // Same field as PushChannel; whichever setter runs last wins.
            set => m_encryptedPushChannel = new SensitiveString(value, true);
        }

        /// <summary>
        /// Data member for platform.
        /// </summary>
        [DataMember]
        public DeviceRegistrationPlatformEnum Platform { get; set; }

        /// <summary>
        /// Data member for unencrypted PushChannel.
        /// </summary>
        public string PushChannel
        {
            get => m_encryptedPushChannel != null ? m_encryptedPushChannel.DecryptedContent : string.Empty;
            set => m_encryptedPushChannel = new SensitiveString(value, false);
        }

    }
}
