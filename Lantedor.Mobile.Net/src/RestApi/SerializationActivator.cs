namespace Lantedor.Mobile.Net.RestApi
{
    public static class SerializationActivator
    {
        /// <summary>
        /// Get reads these entries by index, so index 0 must stay XML and index 1 JSON.
        /// </summary>
        public static string[] AcceptedContentTypes = { "application/xml", "application/jsonrequest" };

        public static ICustomSerializer Get(string[] acceptedTypes, int capacity = 256, bool rspStatusSuccess = true)
        {
            if (acceptedTypes != null)
            {
                foreach (var acceptType in acceptedTypes)
                {
                    // Contains is used so that types carrying parameters, such as a charset, still
                    // match.
                    if (acceptType.Contains(AcceptedContentTypes[0]))
                    {
                        return new XmlSerializer(capacity, rspStatusSuccess);
                    }
                    if (acceptType.Contains(AcceptedContentTypes[1]))
                    {
                        return new JsonSerializer(capacity, rspStatusSuccess);
                    }
                    if (acceptType == "*/*")
                    {
                        return new XmlSerializer(capacity, rspStatusSuccess);
                    }
                }
            }

            // A null list, or no matching entry, falls back to XML.
            return new XmlSerializer(capacity, rspStatusSuccess);
        }
    }
}
