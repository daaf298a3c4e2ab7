namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    using System.Threading.Tasks;
    using Lantedor.Sollarel.Mobile.Core.Common;

    /// <summary>
    /// Every lookup is async, so an endpoint may be fetched remotely rather than cached.
    /// </summary>
    public interface IEndPointProvider
    {
        /// <summary>
        /// Based on a target layer, gets the end points that have been specified
        /// during the logon phase.
        /// </summary>
        /// <param name="resourceName">resourceName </param>
        /// <returns>Ordered list of end global endpoints.</returns>
        Task<SollarelEndPoint> GetEndPointAsync(string resourceName);

        /// <summary>
        /// Gets the Portal's end point.
        /// </summary>
        /// <returns>Portal's end point.</returns>
        Task<SollarelEndPoint> GetPortalEndPointAsync();

        /// <summary>
        /// Gets the STS end point.
        /// </summary>
        /// <returns>STS end point.</returns>
        Task<SollarelEndPoint> GetStsEndPointAsync();

        /// <summary>
        /// Gets global Mobile Push Api endpoints
        /// </summary>
        /// <returns>global Mobile Push Api endpoints</returns>
        Task<SollarelEndPoint> GetMobilePushApiEndPointAsync();

        /// <summary>
        /// Gets global Notification filter Api endpoints
        /// </summary>
        /// <returns>global Notification filter Api endpoints</returns>
        Task<SollarelEndPoint> GetNotificationFilterEndPointAsync();
    }
}
