using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// Enum of the possible trackable action by the /api/account/trace/logon command
    /// </summary>
    public enum TraceableActivity
    {
        /// <summary>
        /// The value 0 is explicit, so the mapping stays fixed if members are added later.
        /// </summary>
        Logon = 0
    }
}
