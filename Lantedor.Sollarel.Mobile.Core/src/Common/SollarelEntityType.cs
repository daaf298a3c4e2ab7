namespace Lantedor.Sollarel.Mobile.Core.Common
{
    using Lantedor.Mobile.Core.Attributes;

    /// <summary>
    /// The possible locations where an operation can be done.
    /// WARNING: these values have a meaning for the backend, do not change them,
    /// change the default value in the binding dictionnaries, or add proper mapping logic.
    /// </summary>
    public enum SollarelEntityType
    {
        /// <summary>
        /// Unknown carries the Ignore attribute, so it is meant as the unset value rather than one
        /// sent to the backend.
        /// </summary>
        [Ignore]
        Unknown = 0,
        UserSite,
        ClientAccount,
        SecurityCenterEntity
    }
}
