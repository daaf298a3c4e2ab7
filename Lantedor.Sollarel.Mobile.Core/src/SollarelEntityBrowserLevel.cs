/*
 * Entity browser levels: none, user sites, client accounts, Security Center entities.
 */
using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Sollarel.Mobile.Core
{
    [Ignore]
    public enum SollarelEntityBrowserLevel
    {
        None = 0,
        UserSites,
        ClientAccounts,
        SecurityCenterEntity
    }
}
