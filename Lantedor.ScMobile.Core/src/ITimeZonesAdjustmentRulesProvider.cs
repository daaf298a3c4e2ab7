using Lantedor.ScMobile.Core.Authentication;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// This interface is used to take care of time zones related to adjustmment rules.
    /// </summary>
    /// <remarks>
    /// Direct server caller to retrieve missing adjustment rules and take care of
    /// persisting them.
    /// </remarks>
    public interface ITimeZonesAdjustmentRulesProvider
    {
        /// <summary>
        /// Gets the adjustment rule asynchronous.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="scEntityTimeZoneId">The sc entity time zone identifier.</param>
        /// <param name="year">The year.</param>
        Task<AdjustmentRuleModel> GetAdjustmentRuleAsync(ConnectionInfo connectionInfo, string scEntityTimeZoneId, int year);
    }
}
