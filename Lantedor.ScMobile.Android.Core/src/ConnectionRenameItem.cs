namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// This class is serialized into the recents apps list to help recover current application information
    /// regarding a location/connection.
    /// </summary>
    [DataContract]
    public class ConnectionRenameItem
    {
        /// <summary>
        /// A DataMember without a Name is serialized under the property name, so renaming a
        /// property changes the stored key.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public Guid ItemId { get; set; }

        [DataMember]
        public string ServerAddress { get; set; }
    }
}
