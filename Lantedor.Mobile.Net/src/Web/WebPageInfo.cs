using System;

namespace Lantedor.Mobile.Net.Web
{
    /// <summary>
    /// Stores the page and the query string of a web request
    /// </summary>
    [Serializable]
    public class WebPageInfo
    {
        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>
        /// The page.
        /// </value>
        public string Page { get; set; }

        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>
        /// The query.
        /// </value>
        public string Query { get; set; }

        /// <summary>
        /// Gets or sets the physical path.
        /// </summary>
        /// <value>
        /// The physical path.
        /// </value>
        public string PhysicalPath { get; set; }
    }
}
