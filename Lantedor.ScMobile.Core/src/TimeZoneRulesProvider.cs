/*
 * Supplies time-zone adjustment rules per time-zone id and year, caching them in a two-level
 * dictionary that is loaded lazily from the persistent store. A cache miss calls the server
 * outside the lock, then adds the rule and writes the whole dictionary back to the store. Failed
 * fetches return null and are not cached, so a later call for the same key asks the server again.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Fetches adjustments rule from persitant store (or API if not found)
    /// </summary>
	public class TimeZoneRulesProvider : ITimeZonesAdjustmentRulesProvider
	{
        /// <summary>
        /// Persistent store holding the cached adjustment rules.
        /// </summary>
        [Dependency]
        private ISecurityCenterPersistentStore PersistentStore { get; set; }
        /// <summary>
        /// Guards every read and write of m_rules; it is released around the server call because
        /// await is not permitted inside a lock.
        /// </summary>
        object m_lock = new object();
        private System.Collections.Generic.IDictionary<string, System.Collections.Generic.IDictionary<int, AdjustmentRuleModel>> m_rules;

        public TimeZoneRulesProvider()
		{
			this.ResolveAllDependencies();
		}

		public async Task<AdjustmentRuleModel> GetAdjustmentRuleAsync(ConnectionInfo connectionInfo, string scEntityTimeZoneId, int year)
		{
			lock (m_lock)
			{
                // The cache is filled from the store on first use; a store with no rules starts an
                // empty dictionary.
                if (m_rules == null)
                {
                    m_rules = PersistentStore.TimezoneAdjustementRules;
                    if(m_rules == null)
                        m_rules = new Dictionary<string, IDictionary<int, AdjustmentRuleModel>>();
                }

                if (m_rules.ContainsKey(scEntityTimeZoneId) && m_rules[scEntityTimeZoneId].ContainsKey(year))
                {
                    return m_rules[scEntityTimeZoneId][year];
                }
            }

            // Two callers missing the same key can both reach the server here.
            var rule = await FetchFromServer(connectionInfo, scEntityTimeZoneId, year);
            if (rule != null)
            {
                lock (m_lock)
                {
                    var rules = m_rules;
                    m_rules = null;

                    if (!rules.ContainsKey(scEntityTimeZoneId))
                    {
                        rules.Add(scEntityTimeZoneId, new Dictionary<int, AdjustmentRuleModel>());
                    }

                    // If another caller stored this year first, its rule stays in the cache while
                    // this call still returns the one it fetched.
                    if (!rules[scEntityTimeZoneId].ContainsKey(year))
                    {
                        rules[scEntityTimeZoneId].Add(year, rule);
                        PersistentStore.TimezoneAdjustementRules = rules;
                    }

                    // m_rules is reloaded from the store after the write-back.
                    m_rules = PersistentStore.TimezoneAdjustementRules;
                    if (m_rules == null)
                        m_rules = new Dictionary<string, IDictionary<int, AdjustmentRuleModel>>();
                }
            }

            return rule;
        }

        private async Task<AdjustmentRuleModel> FetchFromServer(ConnectionInfo connectionInfo, string scEntityTimeZoneId, int year)
        {
            if (connectionInfo == null)
            {
                Logger.TraceError("TimeZoneRulesProvider.FetchFromServer failure: connectionInfo cannot be null");
                return null;
            }

			// Servers without the TimezoneInfoQuery capability get no request; the null result
			// reaches the caller and is not cached.
			if (!ScMobileApiLevelHelper.IsApiAvailable(connectionInfo.ServerInformation, ServerApiCapabilities.TimezoneInfoQuery))
			{
				Logger.TraceWarning("Currently connected server caanot provide time zone information details");
				return null;
			}

			var command = new GetTimezoneInfo(connectionInfo, scEntityTimeZoneId, year);
            var restResult = await command.ExecuteAsync();
            if (restResult.Succeeded)
            {
                var commandResult = restResult.Result;
                var res = commandResult.TimezoneInfo;
                // The REST result is mapped into the model type that is cached and returned.
                return AutoMapperFactory.SharedMapperInstance.Map<AdjustmentRuleRestResult, AdjustmentRuleModel>(res);
            }
            else
            {
                Logger.TraceError($"Error on GetTimezoneInfo: {restResult.Error.ToString()}");
                return null;
            }
        }
    }
}
