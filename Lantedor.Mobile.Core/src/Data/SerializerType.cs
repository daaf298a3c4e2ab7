namespace Lantedor.Mobile.Core.Data
{
    /// <summary>
    /// Enum that indicates the specific type of Serializer
    /// </summary>
    public enum SerializerType
    {
        /// <summary>
        /// Serializer type for Xml 
        /// </summary>
        Xml,
        /// <summary>
        /// Serializer type for Wcf DataCotract 
        /// </summary>
        DataContract,
        SystemXml = Xml,
        XmlSerializer = Xml,
        Default = Xml,
        BinarySerializer = Xml,
        Cached = Xml,
        DataContractSerializer = DataContract,
        DataContractXml = DataContract
    }
}
