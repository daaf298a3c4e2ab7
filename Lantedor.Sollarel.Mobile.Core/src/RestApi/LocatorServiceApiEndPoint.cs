using System;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    /// <summary>
    /// Represent a Api end point information
    /// </summary>
    public class LocatorServiceApiEndPoint
    {
        /// <summary>
        /// The unique identifier of this API.
        /// </summary>
        public string ApiId { get; set; }

        /// <summary>
        /// Date on wich this API end point was last accessed
        /// </summary>
        public DateTime LastAccessDateTime { get; set; }

        /// <summary>
        /// Rest Endpoint URL
        /// </summary>
        public Uri RestUrl { get; set; }
    }
}
