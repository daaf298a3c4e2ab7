using System.Net;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Gets the timezone information for a specific timezone on a given year (to display all information, use year 1900).
    /// </summary>
    public class GetTimezoneInfo : ScMobileAuthenticatedGetCommand<GetTimezoneInfoResult>
    {
        private const string m_subUrlFormat = "timezone/{0}/{1}";

        /// <summary>
        /// Initializes a new instance of the <see cref="GetTimezoneInfo"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="entityTimezoneId">A <see cref="IanaTimezoneId"/> from the <see cref="EntityXml"/> object</param>
        /// <param name="year">The year you want to extract information from (use 1900 to get all information).</param>
        public GetTimezoneInfo(ConnectionInfo connectionInfo, string entityTimezoneId, int year) : base(connectionInfo, GetSubUrl(entityTimezoneId, year))
        {
        }

        private static string GetSubUrl(string entityTimezoneId, int year)
        {
            // The time zone id is URL-encoded because ids such as America/New_York contain a slash
            // that would otherwise split the path. The year is formatted without culture settings.
            return string.Format(m_subUrlFormat, WebUtility.UrlEncode(entityTimezoneId), year);
        }
    }
}
